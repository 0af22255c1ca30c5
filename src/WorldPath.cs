using System.Collections.Generic;

/// <summary>
/// a path from one place to another
/// </summary>
public class WorldPath
	{
	/// <summary>
	/// each point in the path
	/// </summary>
	public List<Point> Path = new List<Point>();
	}
