/*
 * Delays each target's next command by a stun time that scales with skill level, and reports the
 * stun.
 */
using UnityEngine;
using System.Collections.Generic;

public class StunSkill : Skill {

	public Transform Action;
	public int StunTime;
	public int StunTimePerLevel;

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets) {
		base.Execute(manager, skillLevel, executor, targets);
	
		// Example: StunTime 100, StunTimePerLevel 20, level 3 gives 160.
		int stunTime = StunTime + StunTimePerLevel * skillLevel;

		foreach(Creature target in targets)
		{
			manager.DelayCommand(target, stunTime);
			MessageLog.AddMessage(executor.Name + " stuns " + target.Name);

			if (null != Action) {
				SpawnAction(manager, executor, Action, target);
			}
		}
	}
}
