/*
 * Queues the configured attack skill several times as separate battle events against the same
 * targets. The number of attacks grows by one for every NumLevelsPerAttack skill levels.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiAttackSkill : Skill {
	public int NumBaseAttacks;
	public int NumLevelsPerAttack;
	public Skill AttackSkill;
	public float BaseAttackModifier;
	public float AttackModifierPerLevel;

	public override void Execute (BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		base.Execute (manager, skillLevel, executor, targets);

		// For example, NumBaseAttacks 2 with NumLevelsPerAttack 3 at level 7 gives 2 + 2 = 4
		// attacks. A NumLevelsPerAttack of 0 throws DivideByZeroException.
		int numAttacks = NumBaseAttacks + skillLevel / NumLevelsPerAttack;

		for (int i = 0; i < numAttacks; ++i ) {
			// Each successive event gets an extra -10 in its second argument: 0, -10, -20, and so
			// on.
			manager.AddEvent(new BattleEventSkill(executor, targets, AttackSkill), -10 * i );
		}

	}

}
