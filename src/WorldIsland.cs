/*
 * Plain record with settable integer X, Y and Radius.
 */
using UnityEngine;

public class WorldIsland 
{
    public WorldIsland()
	{		
	}

    public int X { get; set; }
    public int Y { get; set; }
    public int Radius { get; set; }
}
