/*
 * Damages each target by a rolled amount. A share of the total damage dealt then heals the
 * executor, which is applied as negative damage to the executor.
 */
using UnityEngine;

public class DrainHp : Skill {	
	public DamageTypes DamageType;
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
			// The roll is a float between center * (1 - DamageVariance) and center * (1 +
			// DamageVariance), truncated to an int.
			int damage = (int)UnityEngine.Random.Range(center * (1 - DamageVariance),
			         							center * (1 + DamageVariance));
			
			int actual = target.Damage(damage, DamageType);
			// Negative results (healing) add nothing to the drain pool.
			totalDrain += Mathf.Max(0, actual);
			MessageLog.AddMessage( executor.Name + " drains " + actual + " HP from " + target.Name );
			if (null != Action) {
				SpawnAction(manager, executor, Action, target);
			}
		}
		// For example, draining 10 and 6 with DrainPercentage 0.5 heals the executor for floor(0.5
		// * 16) = 8.
		totalDrain = Mathf.FloorToInt( DrainPercentage * totalDrain );
		// The heal goes through Damage with a negated amount, so the returned value is negative
		// and is negated again for the message.
		int actualDrain = executor.Damage(-totalDrain,DamageTypes.Light);
		MessageLog.AddMessage( executor.Name + " healed for " + -actualDrain + " HP" );
	}
}
