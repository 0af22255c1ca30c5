/// <summary>
/// Ways a battle action picks its target: a target, ground, the screen, or "only" variants.
/// </summary>
public enum BattleActionTarget
{
    Target,
    TargetGround,
    Screen,
    TargetOnly,
    TargetGroundOnly
}
