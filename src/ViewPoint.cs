using UnityEngine;

/// <summary>
/// a viewpoint
/// </summary>
public class ViewPoint
	{
	/// <summary>
	/// position on the map
	/// </summary>
	public Vector2 Position;

	/// <summary>
	/// Message to display
	/// </summary>
	public string Message;
	}
