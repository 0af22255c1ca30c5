/*
 * Each turn, runs the configured skill on the owning creature alone, using the creature's own
 * Level as the skill level.
 */
using UnityEngine;

public class PassiveUseSkill : PassiveSkill {
	public Skill Skill;
	
	public override void UpdateTurn(BattleManager manager, Creature executor) {
		System.Collections.Generic.List<Creature> targets = new System.Collections.Generic.List<Creature>();
		targets.Add(executor);
		Skill.Execute(manager, executor.Level, executor, targets);
	}
}
