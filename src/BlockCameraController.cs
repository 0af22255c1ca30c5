/*
 * Keeps the camera behind a Player-tagged object. Each frame it eases its follow distance toward
 * Offset, places itself that far back along the player's forward axis plus FixedOffset, and copies
 * the player's rotation.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class BlockCameraController : MonoBehaviour
{
    private float m_offset;

    public Transform Player;
    public float Offset = 0.5f;
    public float ZoomSpeed = 1;
    public Vector3 FixedOffset = Vector3.zero;

    void Start()
    {
        m_offset = Offset;
    }

    void Update()
    {
        if (null == Player)
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (null != player)
            {
                Player = player.transform;
            }
        }

        // Closes deltaTime*ZoomSpeed of the remaining gap each frame, which is about 1.7% at 60
        // fps with ZoomSpeed 1.
        m_offset = Mathf.Lerp(m_offset, Offset, Mathf.Clamp01(Time.deltaTime * ZoomSpeed));

        if (null != Player)
        {
            this.transform.position = Player.position - Player.forward * m_offset + FixedOffset;
            this.transform.rotation = Player.rotation;
        }
    }
}
