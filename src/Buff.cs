using System;

/// <summary>
/// A timed effect on a creature. Duration counts the creature's turns; OnEnd runs when it reaches
/// zero.
/// </summary>
public class Buff
{
    public string Skill;
    public int Duration;
    public bool CombatOnly;
    public Action<Buff, Creature> OnApply;
    public Action<Buff, Creature> OnEnd;
    public Action<Buff, Creature> OnUpdate;
}
