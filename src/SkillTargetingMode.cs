using System;
/// <summary>
/// The entity or entities to receive the skill
/// </summary>
[Serializable, Flags]
public enum SkillTargetingMode
{
    /// <summary>
    /// Self is zero, so it carries no bit and a flag test against Self always succeeds.
    /// </summary>
    Self = 0,
    Friend = 1 << 0,
    Enemy = 1 << 1,
    All = 1 << 2,
    Random = 1 << 3,
    /// <summary>
    /// AllFriends holds both the Friend and All bits, so a Friend flag test also matches it.
    /// </summary>
    AllFriends = Friend | All,
    AllEnemies = Enemy | All,
    RandomFriend = Friend | Random,
    RandomEnemy = Enemy | Random,
}
