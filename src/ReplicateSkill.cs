/*
 * Lets a monster copy itself into empty battle slots of its own party. Each copy is added to the
 * battle. The executor must be a Monster whose object's parent carries a PartyComponent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ReplicateSkill : Skill {

	public Transform Action;
	public int MonsterCount = 1;


	
	public override void Execute (BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		Monster monster = executor as Monster;
		MonsterClass monsterClass = monster.MonsterClass;
		Transform go = executor.Object.transform.parent;
		PartyComponent pc = go.GetComponent<PartyComponent>();

		for (int i = 0; i < MonsterCount; i++) {
			BattleSlot slot = pc.Party.FindEmptySlot();
			// A slot with no position or no row means the party has no free space, so that copy is
			// skipped.
			if ((slot.Position != BattlePosition.None) && (slot.Row != BattleRow.None)) {
				// The base Execute runs once per copy that is actually spawned.
				base.Execute (manager, skillLevel, executor, targets);
				Creature summoned = Dungeon.Instance.AddMonsterToParty(pc, monsterClass, executor.Level, slot);
				manager.AddCreatureToBattle(summoned, false, 0);
				MessageLog.AddMessage(executor.Name + " replicates!");
				
				if (Action != null) {
					SpawnAction(manager, executor, Action, summoned);
				}
			}
		}
		
		
	}
}
