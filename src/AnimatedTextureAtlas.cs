/*
 * Extends a texture atlas with named animation entries, each holding a frame count, a frame rate
 * and an array of frame indices, and finds entries by name.
 */
using System;
using UnityEngine;

[Serializable]
public class TextureAnimationEntry
{
    public string Name;
    public int NumFrames;
    public float FrameRate;
    public int[] Frames;

    public float Length
    {
        get
        {
            // NumFrames times FrameRate; 8 frames with a FrameRate of 0.125 give 1.
            return NumFrames * FrameRate;
        }
    }
}

[Serializable]
public class AnimatedTextureAtlas : TextureAtlas
{
    public TextureAnimationEntry[] Animations;

    public int FindAnimationIndex(string name)
    {
        // Returns the first entry whose Name equals name, or -1 when none does; FindAnimation
        // turns -1 into null.
        return Array.FindIndex(Animations, (TextureAnimationEntry e) => { return e.Name == name; });
    }

    public TextureAnimationEntry FindAnimation(string name)
    {
        int index = FindAnimationIndex(name);
        if (index != -1)
        {
            return Animations[index];
        }
        return null;
    }
}
