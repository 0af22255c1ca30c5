/*
 * Deals rolled damage of one type to each living target. The damage is scaled up by one of the
 * executor's attributes. A negative result from Creature.Damage is reported as healing, so the
 * same skill can serve for healing.
 */
using UnityEngine;
using System;

public class DirectDamageSkill : Skill {
	public DamageTypes DamageType;
	public int BaseDamage;
	public float DamageVariance;
	public int DamagePerLevel;
	public Transform Action;

	public Attribute PrimaryAttribute = Attribute.Intelligence;
	public float AttributeBonus = 0.05f;

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, System.Collections.Generic.List<Creature> targets) {
		base.Execute(manager, skillLevel, executor, targets);
		foreach (Creature target in targets) { 
			if( target.Status != CreatureStatus.Alive ) {
				continue;
			}
			// For example, BaseDamage 10 with DamagePerLevel 5 at level 2 gives a center of 20.
			float center = BaseDamage + DamagePerLevel * skillLevel;
			float mod = 1;
			if( null != executor ) {
				// The attribute adds AttributeBonus * 0.1 per point. For example, Intelligence 20
				// with bonus 0.05 gives mod 1 + 20 * 0.05 * 0.1 = 1.1. With no executor, mod stays
				// 1.
				mod = 1.0f + executor.Attributes.GetAttribute( PrimaryAttribute ) * AttributeBonus * 0.1f;
			}
			center = mod * center;
			int min = Mathf.FloorToInt( center * (1 - DamageVariance ) );
			int max = Mathf.CeilToInt( center * (1 + DamageVariance ) );
			// The integer overload of Random.Range excludes max, so with min 18 and max 22 the
			// roll is 18 to 21.
			int random = UnityEngine.Random.Range(min, max);
			int actual = target.Damage( random, DamageType);
			Debug.Log(string.Format("{0} Dmg {1} ({2}:{3}-{4}) (Base {5} * {6}", Name, actual, random, min, max, center, mod));
			if( !Silent ) {
				if (actual < 0) {
					if (executor == null || executor == target ) {
						MessageLog.AddMessage( target.Name + " healed for " + (-actual) + " HP");
					} else {
						MessageLog.AddMessage( executor.Name + " heals " + target.Name + " for " + (-actual) + " HP" );
					}
				} else if( random > 0 ) {
					if( executor == null || executor == target ) { 
						MessageLog.AddMessage( target.Name + " takes " + actual + " damage" );
					} else {
						MessageLog.AddMessage( executor.Name + " does " + actual + " damage to " + target.Name );
					}
					target.Effects.Add( new BattleEffectAttacked { 
 						Attacker = executor,
						Hit = (actual>0)
					});
				}
			}
			if (null != Action) {
				SpawnAction(manager, executor, Action, target);
			}
		}
	}
}
