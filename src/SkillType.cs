using System;
/// <summary>
/// When a certain skill can be used
/// </summary>
[Serializable, Flags]
public enum SkillType
{
    /// <summary>
    /// Flags start at one, so an unset value of zero matches no usage context.
    /// </summary>
    Adventure = 1 << 0,
    Combat = 1 << 1,
    World = 1 << 2,
    CombatAndAdventure = Combat | Adventure,
    NonCombat = Adventure | World,
    /// <summary>
    /// Anywhere must combine every single context flag when a new one is added.
    /// </summary>
    Anywhere = Combat | Adventure | World
}
