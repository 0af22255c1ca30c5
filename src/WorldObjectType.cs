using System;
using UnityEngine;

/// <summary>
/// A kind of thing on the world map; the assets are in Resources/WorldObjects, found by name.
/// </summary>
public class WorldObjectType : ScriptableObject
{
    public WorldObjectBaseType BaseType;
    public string Description;
    public string InteractiveDescription;
    /// <summary>
    /// Indices into the animations of the world tile atlas.
    /// </summary>
    public int[] IconAnimations;

    private static WorldObjectType[] s_types;

    public string Name
    {
        get { return name; }
    }

    /// <summary>
    /// Null when no type has the name.
    /// </summary>
    public static WorldObjectType FindType(string name)
    {
        if (s_types == null)
        {
            s_types = Array.ConvertAll(Resources.LoadAll("WorldObjects", typeof(WorldObjectType)), o => (WorldObjectType)o);
        }
        return Array.Find(s_types, t => t.Name == name);
    }
}
