/*
 * Base for passive skills. Execute only logs an error. Effects come instead from the per-turn hook
 * and the three Apply hooks, which by default return their input unchanged.
 */
using UnityEngine;

public class PassiveSkill : Skill {
	public override void Execute(BattleManager manager, int skillLevel, Creature executor, System.Collections.Generic.List<Creature> targets) {
        Debug.LogError("Cannot execute passive skill: " + Name);
	}
	
	public virtual void UpdateTurn(BattleManager manager, Creature executor) {}
	
	public virtual CreatureState ApplyToStats(CreatureState stats) { return stats; }
	public virtual CreatureAttributes ApplyToAttributes(CreatureAttributes attr) { return attr; }
	public virtual CreatureResistances ApplyToResistances(CreatureResistances resist) { return resist; }
}
