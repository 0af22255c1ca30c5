/*
 * Makes a plain neutral-type attack on each listed target, sending each target to
 * BaseAttackSkill.AttackTarget with both modifiers at 1 and this skill's hit and miss actions.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttackSkill : BaseAttackSkill {
	public BattleAction ActionHit;
	public BattleAction ActionMiss;

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets) {
		base.Execute(manager, skillLevel, executor, targets);

		foreach (Creature target in targets) { 
			Creature tgt = target;
			// A target that is no longer alive is swapped for the executor's default target, so
			// the attack is not wasted. The null check below covers the case where no default
			// target is left.
			if( target.Status != CreatureStatus.Alive ) {
				tgt = manager.SelectDefaultTarget(executor);
			}
			if( null != tgt ) {
				AttackTarget(manager, skillLevel,  executor, tgt, DamageTypes.Neutral, 1, 1, ActionHit, ActionMiss );
			}			
		}
	}

}
