/*
 * Grants each target a timed buff that turns on monster display on the player's MapUI and turns it
 * off when the buff ends. Both callbacks look up the player through the TurnManager on the
 * "AdventureManager" object each time they run.
 */
using UnityEngine;
using System.Collections.Generic;

public class DetectMonstersSkill : Skill {

	public int Duration = 50;
	public int DurationPerLevel = 50;

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets) {
		base.Execute(manager, skillLevel, executor, targets);
		// Example: level 2 gives 50 + 50 * 2 = 150.
		int duration = Duration + DurationPerLevel * skillLevel;
		
		foreach (Creature target in targets) { 
			target.AddBuff( new Buff {
				Duration = duration,
				OnApply = (b,c) => {
					// The player and its MapUI are looked up when the buff is applied, not when
					// the skill executes.
					TurnManager turnManager = GameObject.Find ("AdventureManager").GetComponent<TurnManager>();
					Transform player = turnManager.Player;
					MapUI playerMap = player.GetComponent<MapUI>();
					
					playerMap.ShowMonsters = true;
				},
				OnEnd = (b,c) => { 
					MessageLog.AddMessage( "Detect Monsters has ended." );
					TurnManager turnManager = GameObject.Find ("AdventureManager").GetComponent<TurnManager>();
					Transform player = turnManager.Player;
					MapUI playerMap = player.GetComponent<MapUI>();
					
					playerMap.ShowMonsters = false;
				},
				OnUpdate = (b,c) => {}
			});
		}
	}
	
}
