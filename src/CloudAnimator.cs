/*
 * Spawns NumClouds cloud prefabs as children at random positions and moves each left every frame
 * at its own speed. Any cloud that passes x = -1920 is sent back to the right with a new height,
 * depth and speed. m_clouds and m_velocity are parallel lists sharing one index per cloud.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CloudAnimator : MonoBehaviour
{
	public Transform[] CloudTypes;
	public Vector2 CloudRange;
	public Vector2 SpeedRange;

	public int NumClouds = 5;

	List<Transform> m_clouds;
	List<float> m_velocity;

	// Use this for initialization
	void Start()
	{
		m_clouds = new List<Transform>();
		m_velocity = new List<float>();

		for (int i = 0; i < NumClouds; i++)
		{
			var ct = CloudTypes.FromArray();
			// Depth on z comes from CloudRange, so the inspector controls how near or far clouds
			// sit.
			var go = Instantiate(ct, new Vector3(UnityEngine.Random.Range(-3200.0f, 3200.0f), UnityEngine.Random.Range(-50, -100), UnityEngine.Random.Range(CloudRange.x, CloudRange.y)), Quaternion.identity) as Transform;
			go.parent = transform;

			m_clouds.Add(go);
			m_velocity.Add(UnityEngine.Random.Range(SpeedRange.x, SpeedRange.y));
		}
	}

	void Update()
	{
		// Update all clouds
		for (int i = 0; i < m_clouds.Count; i++)
		{
			

			// Apply velocity
			m_clouds[i].position -= new Vector3(m_velocity[i] * Time.deltaTime, 0, 0);

			// If cloud is offscreen, pick a new one and reset it
			if (m_clouds[i].position.x < -1920)
			{
				// The cloud re-enters from the right, between 1600 and 3200 on x, with its speed
				// redrawn from SpeedRange.
				m_clouds[i].position = new Vector3(UnityEngine.Random.Range(3200.0f, 1600.0f), UnityEngine.Random.Range(-60, -120), UnityEngine.Random.Range(CloudRange.x, CloudRange.y));
				m_velocity[i] = UnityEngine.Random.Range(SpeedRange.x, SpeedRange.y);
			}
		}			
	}
}
