/*
 * Restores a rolled amount of MP to each target. The result is clamped to the range 0 to MaxMP,
 * and the message reports the real change.
 */
using UnityEngine;

public class RestoreMpSkill : Skill {
	
	public int MpRestored;
	public int MpRestoredPerLevel;
	public float Variance;
	public Transform Action;
	
	public override void Execute(BattleManager manager, int skillLevel, Creature executor, System.Collections.Generic.List<Creature> targets) {
		base.Execute(manager, skillLevel, executor, targets);
		foreach (Creature target in targets) { 
			int center = MpRestored + MpRestoredPerLevel * skillLevel;
			int restored = (int)UnityEngine.Random.Range(center * (1 - Variance),
			         							center * (1 + Variance));
			// For example, a target at 30 of 40 MP that rolls 15 is clamped to 40, so it reports
			// 10.
			int actual =  Mathf.Clamp( target.Stats.MP + restored, 0, target.Stats.MaxMP ) - target.Stats.MP; 
			target.Stats.MP = Mathf.Clamp( target.Stats.MP + restored, 0, target.Stats.MaxMP );
			if( executor == null || executor == target ) {
				MessageLog.AddMessage( target.Name + " restores " + actual + " MP");
			} else {
				MessageLog.AddMessage( executor.Name + " restores " + actual + " MP to " + target.Name );
			}
			if (null != Action) {
				SpawnAction(manager, executor, Action, target);
			}
		}
	}
}
