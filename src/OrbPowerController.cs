using UnityEngine;

public class OrbPowerController : MonoBehaviour 
{
	/// <summary>
	/// Only stored here; Update does nothing with it.
	/// </summary>
	public float EmissionRate;
	
	// Update is called once per frame
	void Update () 
	{
		
	}
}
