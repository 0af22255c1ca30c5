/// <summary>
/// Who a behaviour condition checks: self, one ally or enemy, or all of them.
/// </summary>
public enum BehaviourConditionTargets
{
    Self,
    Ally,
    AllAllies,
    Enemy,
    AllEnemies
}
