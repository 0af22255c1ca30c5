/*
 * Resolves one attack in two stages. First, a dodge roll decides hit or miss. On a hit, a damage
 * roll follows, using the tuning values on BattleManager.Instance. AttackTarget ties the stages
 * together: it records an attacked effect on the target, queues a damage or miss event with the
 * manager, and spawns the matching visual action. Damage is not subtracted here; it is carried by
 * the queued BattleEventDamage.
 */
using UnityEngine;
using System;

public class BaseAttackSkill : Skill {
	private enum AttackResult {
		Hit,
		Miss
	}
	
	private AttackResult Attack(Creature attacker, Creature defender) {
		Debug.Log(string.Format("{0} attacks {1}", attacker, defender));

		// The attacker's agility lowers the defender's dodge by the truncated square root of
		// (Agility - 1). For example, Dodge 20 against Agility 10 gives 20 - 3 = 17. The result is
		// then floored at 0.
		int dodge = defender.Stats.Dodge - (int)Mathf.Sqrt( Mathf.Max(0, attacker.Attributes.Agility - 1) );
		dodge = Mathf.Max(0, dodge);

		// The roll is an integer from 0 to 99, so the miss chance is dodge percent, capped at 90.
		// With dodge 17, rolls 0 to 16 miss.
		if (UnityEngine.Random.Range(0, 100) < Mathf.Min(90, dodge)) {
			Debug.Log("Dodged");
			return AttackResult.Miss;
		} else {
			Debug.Log("Hit");
			return AttackResult.Hit;
		}
	}

	private int CalculateDamage(Creature attacker, float attackModifier, Creature defender, float defenseModifier) {
		int atkPower = Mathf.FloorToInt(attacker.Stats.Attack * attackModifier);
		int defPower = Mathf.FloorToInt(defender.Stats.Defense * defenseModifier);
		Debug.Log(string.Format("{0} damages {1} - {2} vs {3}", attacker, defender, atkPower, defPower));

		float diff = atkPower - defPower;
		// This is a logistic curve in (0, 1) over the attack/defense gap, with AttackDefenseExp
		// controlling how steep it is. An equal gap (diff 0) gives 0.5.
		float multiplier = 1.0f / (1.0f + Mathf.Exp( -diff / BattleManager.Instance.AttackDefenseExp));
		float baseDamage = BattleManager.Instance.AttackDamageScale * Mathf.Pow( BattleManager.Instance.AttackDamageBase + atkPower, BattleManager.Instance.AttackDamageExp );

		// The curve is remapped so that the multiplier runs from 1 up to 2 when attack is at least
		// defense, and from 0.5 up to 1 when it is lower. At diff 0 the value is 1 + (0.5 - 0.5) *
		// 2 = 1.
		if (diff >= 0) {
			multiplier = 1.0f + (multiplier - 0.5f) * 2;
		} else {
			multiplier += 0.5f;
		}
		float center = baseDamage * multiplier;
		float halfVariance = BattleManager.Instance.DamageVariation;
		float min = center * (1 - halfVariance);
		float max = center * (1 + halfVariance);
		// Both bounds are rounded outward and kept at least 1. For example, center 10 with
		// DamageVariation 0.2 gives 8 to 12. The float roll is then truncated to an int.
		min = Mathf.Max(1, Mathf.Floor( min ));
		max = Mathf.Max(1, Mathf.Ceil( max ));
		int randomDamage = (int)UnityEngine.Random.Range(min, max);
		Debug.Log(string.Format("Damage: {0} - {1} = {2} ({3}->{4}({5}))", min, max, randomDamage, baseDamage, center, multiplier));
		return randomDamage;
	}
	
	protected virtual void AttackTarget(  BattleManager manager, int skillLevel, Creature executor, Creature target, DamageTypes damageType, float attackModifier, float defenseModifier, BattleAction hitAction, BattleAction missAction) {

		AttackResult result = Attack(executor, target);
		BattleEffectAttacked atkEffect = new BattleEffectAttacked { 
			Attacker = executor,
			Hit = (AttackResult.Hit == result)
		};
		// The attacked effect is added on a hit and on a miss alike. Its Hit flag records which
		// one happened.
		target.Effects.Add( atkEffect );
		
		if (result == AttackResult.Hit) {
			int damage = CalculateDamage(executor, attackModifier, target, defenseModifier);
			manager.AddEvent(new BattleEventDamage(executor, target, damage, damageType), 0);
			SpawnAction(manager, executor, hitAction.transform, target);
			
			// The hit flash runs only when the target has a scene object.
			if (null != target.Object) {
				MonsterController mc = target.Object.GetComponent<MonsterController>();
				mc.Flash(0.2f, 0.1f);
			}
		} else {
			manager.AddEvent(new BattleEventMiss(executor, target), 0);
			SpawnAction(manager, executor, missAction.transform, target);
		}
	}
}
