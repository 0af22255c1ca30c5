/// <summary>
/// What happened to a creature, for its portrait or sprite to show.
/// </summary>
public class BattleEffect
{
}

public class BattleEffectAttacked : BattleEffect
{
    public Creature Attacker;
    public bool Hit;
}

public class BattleEffectDamage : BattleEffect
{
    public int Damage;
    public DamageTypes DamageType;
}
