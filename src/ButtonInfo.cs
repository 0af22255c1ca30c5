/*
 * Button description: name, an atlas and entry index for its image, and the keys it binds.
 */
using UnityEngine;

public struct ButtonInfo
{
    public string Name;

    public TextureAtlas Atlas;
    public int AtlasEntry;

    public KeyCode[] Keys;
}
