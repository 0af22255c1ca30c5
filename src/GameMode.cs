/*
 * Top-level game modes, from Start through MainMenu, World and Town to Adventure.
 */
using UnityEngine;

public enum GameMode
{
    Start,
    MainMenu,
    World,
    Town,
    Adventure
}
