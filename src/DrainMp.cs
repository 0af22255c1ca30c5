/*
 * Takes a rolled amount of MP from each target and gives the executor a percentage of the total.
 * The executor's new MP is capped at its MaxMP.
 */
using UnityEngine;

public class DrainMp : Skill {	
	public int BaseDamage;
	public float DamageVariance;
	public int DamagePerLevel;
	public float DrainPercentage;
	public Transform Action;
	
	public override void Execute(BattleManager manager, int skillLevel, Creature executor, System.Collections.Generic.List<Creature> targets) {
		base.Execute(manager, skillLevel, executor, targets);

		int totalDrain = 0;
		foreach (Creature target in targets) { 
			int center = BaseDamage + DamagePerLevel * skillLevel;
			int damage = (int)UnityEngine.Random.Range(center * (1 - DamageVariance),
			         							center * (1 + DamageVariance));
			// Capping the take at the target's current MP means the pool only counts MP that was
			// actually removed.
			damage = Mathf.Min(damage, target.Stats.MP);
			totalDrain += damage;
			MessageLog.AddMessage( executor.Name + " absorbs " + damage + " MP from " + target.Name );
			target.Stats.MP = Mathf.Max(0,target.Stats.MP - damage);
			if (null != Action) {
				SpawnAction(manager, executor, Action, target);
			}
		}
		// For example, an executor at 45 of 50 MP receiving floor(20 * 0.5) = 10 ends at 50. It
		// reports 5 recovered.
		int newMp = Mathf.Min(executor.Stats.MaxMP, executor.Stats.MP + Mathf.FloorToInt( totalDrain * DrainPercentage ) );
		int actualMp = newMp - executor.Stats.MP;			
		// No message is printed when nothing was gained.
		if (actualMp > 0) {
			MessageLog.AddMessage( executor.Name + " recovers " + actualMp + " MP" );
		}

		executor.Stats.MP = newMp;
	}
}
