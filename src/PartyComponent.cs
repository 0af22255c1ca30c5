using UnityEngine;

/// <summary>
/// Puts a party on a scene object: the player in the dungeon, or a group of monsters.
/// </summary>
public class PartyComponent : MonoBehaviour
{
    public Party Party;
}
