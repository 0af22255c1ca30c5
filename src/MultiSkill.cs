/*
 * Runs a list of sub-skills in order at the same skill level. Either they share the given targets,
 * or each one picks its own targets.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiSkill : Skill {
	
	public List<Skill> Skills;
	public bool PerSkillTargeting;

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets) {
		base.Execute(manager, skillLevel, executor, targets);

		// Only Execute is called on the sub-skills, not PreExecute, so their MpCost is not
		// deducted here.
		foreach (Skill s in Skills) {
			if( PerSkillTargeting ) {
				// Each sub-skill applies its own Targeting mode to the original target list.
				List<Creature> newTargets = SelectTargets(manager, executor, s.Targeting, targets );
				s.Execute(manager, skillLevel, executor, newTargets);
			} else {
				s.Execute(manager, skillLevel, executor, targets);
			}
		}

	}

}
