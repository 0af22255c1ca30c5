/*
 * Events a battle runs. Each has a time, an owner and a flag for whether the player must choose,
 * and Execute carries out its effect. Execute does nothing for the base class and for a turn
 * command. The skill event hands over to the skill, and the damage and miss events report to the
 * message log.
 */
using System.Collections.Generic;

/// <summary>
/// Something that happens at a battle time: a creature's turn, a skill, damage or a miss.
/// </summary>
public class BattleEvent
{
    public int Time;
    public Creature Owner;
    public bool NeedsUserInput;

    public BattleEvent(Creature owner, bool needsUserInput)
    {
        Owner = owner;
        NeedsUserInput = needsUserInput;
    }

    public virtual void Execute(BattleManager manager)
    {
    }

    /// <summary>
    /// Gives the event type and the owner's name, with the skill name added for skill events.
    /// </summary>
    public override string ToString()
    {
        return GetType().Name + " " + Owner;
    }
}

/// <summary>
/// A creature's turn to choose an action.
/// </summary>
public class BattleEventCommand : BattleEvent
{
    public bool Updated;

    public BattleEventCommand(Creature owner, bool needsUserInput) : base(owner, needsUserInput)
    {
    }
}

/// <summary>
/// A skill taking effect; its cost was paid when it was chosen.
/// </summary>
public class BattleEventSkill : BattleEvent
{
    public List<Creature> Targets;
    public Skill Skill;

    public BattleEventSkill(Creature owner, List<Creature> targets, Skill skill) : base(owner, false)
    {
        Targets = targets;
        Skill = skill;
    }

    public override void Execute(BattleManager manager)
    {
        Skill.Execute(manager, Owner.Level, Owner, Targets);
    }

    public override string ToString()
    {
        return base.ToString() + ": " + Skill.Name;
    }
}

public class BattleEventDamage : BattleEvent
{
    public Creature Target;
    public int Damage;
    public DamageTypes DamageType;

    public BattleEventDamage(Creature attacker, Creature target, int damage, DamageTypes damageType) : base(attacker, false)
    {
        Target = target;
        Damage = damage;
        DamageType = damageType;
    }

    /// <summary>
    /// The number recorded and logged is the HP actually lost after resistance and clamping. For
    /// example, 20 fire damage against a 25 percent resistance takes 15, but only 10 if the target
    /// had 10 HP left.
    /// </summary>
    public override void Execute(BattleManager manager)
    {
        int actual = Target.Damage(Damage, DamageType);
        Target.Effects.Add(new BattleEffectDamage { Damage = actual, DamageType = DamageType });
        MessageLog.AddMessage(Owner.Name + " does " + actual + " damage to " + Target.Name);
    }
}

public class BattleEventMiss : BattleEvent
{
    public Creature Target;

    public BattleEventMiss(Creature attacker, Creature target) : base(attacker, false)
    {
        Target = target;
    }

    public override void Execute(BattleManager manager)
    {
        MessageLog.AddMessage(Owner.Name + " misses " + Target.Name);
    }
}
