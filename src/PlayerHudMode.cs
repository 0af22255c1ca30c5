/*
 * Player HUD states, from default and disabled through selection, inventory, item, skill and
 * targeting.
 */
using UnityEngine;

public enum PlayerHudMode
{
    Default,
    Disable,
    SelectPlayer,
    Inventory,
    Item,
    Skill,
    Target,
}
