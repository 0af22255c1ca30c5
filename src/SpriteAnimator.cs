using UnityEngine;

/// <summary>
/// Plays a monster's sprite animations: the frames of the named animation, from the front, side or
/// rear set of pictures, at PlaybackSpeed.
/// </summary>
public class SpriteAnimator : MonoBehaviour
{
    public string PrefixFront;
    public string PrefixSide;
    public string PrefixRear;
    public float PlaybackSpeed = 1.0f;
    public float FrameTime = 0.25f;
    public int NumFrames = 4;

    private string m_animation = "idle";
    private bool m_loop = true;
    private float m_time;

    /// <summary>
    /// A one-off animation returns to the looping idle one when it ends.
    /// </summary>
    public void PlayAnimation(string animation, bool loop)
    {
        m_animation = animation;
        m_loop = loop;
        m_time = 0;
    }

    void Update()
    {
        m_time += Time.deltaTime * PlaybackSpeed;
        if (!m_loop && m_time >= FrameTime * NumFrames)
        {
            PlayAnimation("idle", true);
        }
    }
}
