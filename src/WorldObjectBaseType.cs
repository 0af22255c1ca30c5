using System;
/// <summary>
/// Stub corresponding to every type in WorldObject.  Used for the editor, level generating, and JSON
/// </summary>
[Serializable]
public enum WorldObjectBaseType
{
	/// <summary>
	/// Serialized, so new kinds must be appended to keep stored values.
	/// </summary>
	Default,
	Town,
	Dungeon,
	Mine,
	Treasure,
	Quest,
	TownProxy,
	Void,
    ThievesGuild,
    Trainer,
    Outpost
}
