/*
 * Attaches a timed buff to each target. On every buff update, the buff queues the configured skill
 * against that target alone. Unless Delay is set, the skill is also queued once right away.
 */
using UnityEngine;
using System.Collections.Generic;

public class RepeatedSkill : Skill {
	
	public Skill Skill;
	public bool Delay;
	public int Duration;
	public int DurationPerLevel;

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, System.Collections.Generic.List<Creature> targets) {
		base.Execute(manager, skillLevel, executor, targets);
		int duration = Duration + DurationPerLevel * skillLevel;
		foreach (Creature target in targets) { 
			// Each target gets its own one-element list, captured by its buff's update callback.
			List<Creature> skillTargets = new List<Creature>();
			skillTargets.Add(target);

			target.AddBuff( new Buff {
				Skill = Name,
				Duration = duration,
				OnApply = (b,c) => {},
				OnEnd = (b,c) => {},
				OnUpdate = (b,c) => { 
					manager.AddEvent(new BattleEventSkill(executor, skillTargets, Skill), 0); 
				}
			});


			if( !Delay ) {
				manager.AddEvent(new BattleEventSkill(executor, skillTargets, Skill), 0);
			}
		}
	}
}
