/*
 * Adds new monsters of a set class to the executor's party, up to MonsterCount. Each is placed in
 * a free battle slot and added to the battle. The party comes from the PartyComponent on the
 * parent of the executor's object.
 */
using UnityEngine;
using System.Collections.Generic;

public class SummonSkill : Skill {
	
	public Transform Action;
	public MonsterClass MonsterType;
	public int MonsterCount = 1;
	
	public override void Execute(BattleManager manager, int skillLevel, Creature executor, System.Collections.Generic.List<Creature> targets) {
		Transform go = executor.Object.transform.parent;
		PartyComponent pc = go.GetComponent<PartyComponent>();

		for (int i = 0; i < MonsterCount; i++) {
			BattleSlot slot = pc.Party.FindEmptySlot();
			// When no free slot is found, that summon is skipped. The base Execute runs only for
			// summons that happen.
			if ((slot.Position != BattlePosition.None) && (slot.Row != BattleRow.None)) {
				base.Execute (manager, skillLevel, executor, targets);
				Creature summoned = Dungeon.Instance.AddMonsterToParty(pc, MonsterType, executor.Level, slot);
				manager.AddCreatureToBattle(summoned, false, 0);
				MessageLog.AddMessage(executor.Name + " summons  " + summoned.Name);
				
				if (Action != null) {
					SpawnAction(manager, executor, Action, summoned);
				}
			}
		}
	}
}
