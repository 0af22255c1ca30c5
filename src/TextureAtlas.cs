using System;
using UnityEngine;

/// <summary>
/// One picture inside an atlas texture: its rect in pixels and in texture coordinates.
/// </summary>
[Serializable]
public class TextureAtlasEntry
{
    public string Name;
    public Rect Rect;
    public Rect UvRect;
}

/// <summary>
/// Many named pictures packed in one texture.
/// </summary>
[Serializable]
public class TextureAtlas : ScriptableObject
{
    public Texture Texture;
    public TextureAtlasEntry[] Entries;

    /// <summary>
    /// -1 when no entry has the name.
    /// </summary>
    public int FindIndex(string name)
    {
        return Array.FindIndex(Entries, e => e.Name == name);
    }

    public TextureAtlasEntry FindEntry(string name)
    {
        int index = FindIndex(name);
        return index == -1 ? null : Entries[index];
    }
}
