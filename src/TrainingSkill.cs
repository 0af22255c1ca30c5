/*
 * Teaches a set skill to living targets that do not know it yet, then refreshes their stats.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TrainingSkill : Skill {
	
	public Skill Skill;

	public override bool CanTarget(Creature target) {
		// Creatures that already know the skill cannot be chosen.
		return base.CanTarget(target) && !target.Skills.Contains( Skill );
	}

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets) {
		base.Execute(manager, skillLevel, executor, targets);
		foreach (Creature target in targets) { 
			// The check is repeated here so that a target passed in directly does not get the
			// skill added twice.
			if( !target.Skills.Contains( Skill ) ) {
				MessageLog.AddMessage( target.Name + " learns " + Skill.Name );
				target.Skills.Add( Skill );
				target.UpdateStats();
			}
		}

	}
}
