using UnityEngine;

/// <summary>
/// Builds a hero's portrait pictures. The art is a blank placeholder texture named after the
/// settings; the background is the class's entry of the portrait atlas.
/// </summary>
public static class PortraitGenerator
{
    public static TextureAtlasEntry GetBackground(PortraitSettings settings)
    {
        return GameUI.PortraitAtlas.FindEntry(settings.ClassName.ToLower());
    }

    public static Texture GeneratePortrait(PortraitSettings settings)
    {
        Texture2D portrait = new Texture2D((int)GameUI.ProfileImageWidth, (int)GameUI.ProfileImageHeight, TextureFormat.RGB24, false);
        portrait.name = "portrait_" + settings.Race + "_" + settings.Portrait + "_" + settings.ClassName;
        return portrait;
    }
}
