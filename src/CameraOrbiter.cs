/*
 * Each frame, circles the camera around Target at Distance, with height set to the dungeon's
 * larger side.
 */
using UnityEngine;

public class CameraOrbiter : MonoBehaviour
{
    public float Distance;
    public float Speed;
    public float Height;
    public Vector3 Target;

    float m_timer;

	void Update()
	{
        Dungeon dgn = GameObject.Find("Dungeon").GetComponent<Dungeon>();
        Height = Mathf.Max(dgn.Width, dgn.Height);
        m_timer += Time.deltaTime;
        // Facing is set before moving, so the camera looks from its previous position.
        transform.LookAt(Target);
        transform.position = Target + new Vector3(
            Distance * Mathf.Sin(m_timer * Speed),
            Height,
            Distance * Mathf.Cos(m_timer * Speed));
	}
}
