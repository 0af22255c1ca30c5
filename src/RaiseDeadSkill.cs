/*
 * Revives dead party members at a percentage of their base maximum HP. If a battle is in progress,
 * they are added back into it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class RaiseDeadSkill : Skill {
	public int PercentHealed;

	public override bool CanExecute(Creature executor) {
		if( executor == null ) {
			// With no executor, the check uses the game's party instead of the executor's party.
			return Game.Party.ActiveMembers.Any( c => c.Status != CreatureStatus.Alive );
		}
		// Executing requires enough MP and at least one active member who is not alive.
		return base.CanExecute (executor) && executor.Party.ActiveMembers.Any(c => c.Status != CreatureStatus.Alive);
	}

	public override bool CanTarget(Creature target) {
		// Only Dead counts here, so members in other non-alive states cannot be chosen.
		return target.Status == CreatureStatus.Dead;
	}

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets) {
		base.Execute(manager, skillLevel, executor, targets);
		foreach (Creature target in targets) 
		{
			// Multiplication comes before the integer division. For example, 50 percent of 85
			// MaxHP gives 4250 / 100 = 42 HP.
			target.Stats.HP = (PercentHealed * target.BaseStats.MaxHP)/100;
			MessageLog.AddMessage(target.Name + " returns from the dead");

			// Outside battle, only HP is restored.
			if( null != manager ) {
				manager.AddCreatureToBattle(target, target is Character, 0);
			}


		}
	}


}
