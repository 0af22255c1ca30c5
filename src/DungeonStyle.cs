/*
 * Assets describing a dungeon style: part prefabs, fog and light values, object counts, a monster
 * set, music and clutter prefabs. FindPartByName maps a name to its prefab, checking clutter
 * before the part set, and returns the first match or null when nothing has that name.
 */
using UnityEngine;
using System;

public class DungeonPartSet : ScriptableObject
{
	public Transform[] Walls;
	public Transform[] Corners;
	public Transform[] Caps;
	public Transform[] Floors;
	public Transform[] Ceilings;
	public Transform PartDoor;
	public Transform LockedDoor;
	public Transform Archway;
	public Transform FloorSwitch;
	public Transform WallSwitch;

	public Transform PartEntrance;
	public Transform PartExit;
	
	public Transform[] Traps;
	public Transform Artifact;

	public Transform FindPartByName(string name)
	{
		// Single parts are checked first in this fixed order, then the arrays from Traps to
		// Ceilings, so with duplicate names the earliest wins; every single field and array must
		// be assigned, since each is read without a null check.
		if(PartDoor.name == name) return PartDoor;
		if(LockedDoor.name == name) return LockedDoor;
		if(Archway.name == name) return Archway;
		if(FloorSwitch.name == name) return FloorSwitch;
		if(WallSwitch.name == name) return WallSwitch;
		if(PartEntrance.name == name) return PartEntrance;
		if(PartExit.name == name) return PartExit;
		if(Artifact.name == name) return Artifact;
		Transform result = Array.Find(Traps, t => t.name == name) ??
							Array.Find(Walls, t => t.name == name) ??
							Array.Find(Corners, t => t.name == name) ??
							Array.Find(Caps, t => t.name == name) ??
							Array.Find(Floors, t => t.name == name) ??
							Array.Find(Ceilings, t => t.name == name);
		return result;
	}
}

[System.Serializable]
public class DungeonEnvironment
{
	public float AmbientLight;
	public Color FogColor;
	public float FogStart;
	public float FogEnd;
}


[System.Serializable]
public class DungeonObjectDistribution
{
	public int Treasure;
	public int QualityTreasure;
	public int SpecialTreasure;
	public int TrapCount;
	public int MonsterCount;
}

[System.Serializable]
public class DungeonStyle : ScriptableObject 
{
	public DungeonGenerationSettings Settings;
	public DungeonEnvironment Environment;

	public DungeonPartSet Parts;
	public DungeonObjectDistribution Distribution;
	public DungeonMonsterSet MonsterSet;

	public AudioClip Music;

	public Transform[] Clutter;

	public Transform FindPartByName(string name)
	{
		// Clutter prefabs take precedence over parts with the same name.
		Transform t = Array.Find(Clutter, t2 => t2.name == name);
		if(null == t)
		{
			t = Parts.FindPartByName(name);
		}
		return t;
	}
}
