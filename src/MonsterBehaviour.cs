using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One thing a monster may do: use Skill (its attack when null) on Target, when Requirement holds
/// for ConditionTarget.
/// </summary>
[Serializable]
public class MonsterBehaviour
{
    public Skill Skill;
    public BehaviourConditionRequirement Requirement;
    public BehaviourConditionTargets ConditionTarget;
    public BehaviourConditionTargets Target = BehaviourConditionTargets.Enemy;

    private bool Meets(Creature c)
    {
        switch (Requirement)
        {
            case BehaviourConditionRequirement.HealthFull: return c.Stats.HP >= c.Stats.MaxHP;
            case BehaviourConditionRequirement.HealthHalf: return c.Stats.HP * 2 <= c.Stats.MaxHP;
            case BehaviourConditionRequirement.HealthQuarter: return c.Stats.HP * 4 <= c.Stats.MaxHP;
            case BehaviourConditionRequirement.HealthLow: return c.Stats.HP * 10 <= c.Stats.MaxHP;
            case BehaviourConditionRequirement.MagicFull: return c.Stats.MP >= c.Stats.MaxMP;
            case BehaviourConditionRequirement.MagicHalf: return c.Stats.MP * 2 <= c.Stats.MaxMP;
            case BehaviourConditionRequirement.MagicQuarter: return c.Stats.MP * 4 <= c.Stats.MaxMP;
            case BehaviourConditionRequirement.MagicLow: return c.Stats.MP * 10 <= c.Stats.MaxMP;
            case BehaviourConditionRequirement.Dead: return c.Status != CreatureStatus.Alive;
        }
        return true;
    }

    /// <summary>
    /// The creatures a condition or a target of that kind is about; only the Dead requirement looks
    /// at the fallen.
    /// </summary>
    private List<Creature> Candidates(BehaviourConditionTargets targets, Creature self, List<Creature> allies, List<Creature> enemies)
    {
        List<Creature> group = targets == BehaviourConditionTargets.Self ? new List<Creature> { self }
            : targets == BehaviourConditionTargets.Ally || targets == BehaviourConditionTargets.AllAllies ? allies : enemies;
        bool dead = Requirement == BehaviourConditionRequirement.Dead;
        return group.Where(c => c != null && (c.Status == CreatureStatus.Alive) != dead).ToList();
    }

    public bool ConditionsSatisfied(Creature self, List<Creature> allies, List<Creature> enemies)
    {
        if (Requirement == BehaviourConditionRequirement.Always)
        {
            return true;
        }
        List<Creature> group = Candidates(ConditionTarget, self, allies, enemies);
        if (ConditionTarget == BehaviourConditionTargets.AllAllies || ConditionTarget == BehaviourConditionTargets.AllEnemies)
        {
            return group.Count > 0 && group.All(Meets);
        }
        return group.Any(Meets);
    }

    /// <summary>
    /// The whole group for an All target; else one creature, one that meets the requirement when
    /// the condition is about the same group, and the enemy in front for an Enemy target.
    /// </summary>
    public List<Creature> SelectTarget(Creature self, List<Creature> allies, List<Creature> enemies)
    {
        List<Creature> candidates = Candidates(Target, self, allies, enemies);
        if (Target == BehaviourConditionTargets.AllAllies || Target == BehaviourConditionTargets.AllEnemies)
        {
            return candidates;
        }
        bool sameGroup = (Target == BehaviourConditionTargets.Ally) == (ConditionTarget == BehaviourConditionTargets.Ally || ConditionTarget == BehaviourConditionTargets.AllAllies)
            && Target != BehaviourConditionTargets.Self && ConditionTarget != BehaviourConditionTargets.Self;
        if (sameGroup && candidates.Any(Meets))
        {
            candidates = candidates.Where(Meets).ToList();
        }
        else if (Target == BehaviourConditionTargets.Enemy)
        {
            return new List<Creature> { BattleManager.SelectDefaultTarget(self, enemies) };
        }
        return new List<Creature> { candidates.FromArray() };
    }

    public override string ToString()
    {
        return (Skill == null ? "Attack" : Skill.Name) + " on " + Target + " when " + ConditionTarget + " " + Requirement;
    }
}
