/*
 * Widens the player's "Light" child light for a timed duration. The light's range grows once per
 * target and shrinks by the same amount when each target's buff ends. Range and duration scale
 * with skill level.
 */
using UnityEngine;
using System.Collections.Generic;

public class LightSkill : Skill {

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets) {
		base.Execute(manager, skillLevel, executor, targets);
		TurnManager turnManager = GameObject.Find ("AdventureManager").GetComponent<TurnManager>();
		Transform player = turnManager.Player;
		Light pLight = player.transform.FindChild("Light").light;
		// Integer division, so level 3 adds 3 + 1 = 4 range and lasts 100 + 150 = 250.
		int range = 3 + skillLevel / 2;
		int duration = 100 + skillLevel * 50;
		
		foreach (Creature target in targets) { 
			// Each target's buff widens the light and removes the same range in OnEnd.
			pLight.range += range;
			target.AddBuff( new Buff {
				Duration = duration,
				OnEnd = (b,c) => {
                    // The end callback looks up the player light again rather than reusing pLight.
                    TurnManager TurnManagerInstance = GameObject.Find("AdventureManager").GetComponent<TurnManager>();
					Transform Player = TurnManagerInstance.Player;
					Light PlayerLight = Player.transform.FindChild("Light").light;
					PlayerLight.range -= range;
					MessageLog.AddMessage( "Light is extinguished");
				},
                OnUpdate = (b, c) => {
                    // Warnings are shown only when the remaining Duration equals exactly 20 or 5.
                    if (b.Duration == 20) MessageLog.AddMessage("Light is running low");
                    else if (b.Duration == 5) MessageLog.AddMessage("Light is almost gone");
                }
			});
		}
	}
	
}
