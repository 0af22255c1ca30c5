using UnityEngine;

/// <summary>
/// Currently used for potions, something that can be used by the player on the battle field
/// </summary>
public class UsableItem : Item
{
    /// <summary>
    /// The skill used when the item is used, at SkillLevel.
    /// </summary>
    public Skill Skill;
    public int SkillLevel = 1;
}
