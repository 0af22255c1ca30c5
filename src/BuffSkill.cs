/*
 * Applies a timed change to each target's stats, attributes and resistances. Each value is a base
 * amount plus a per-level amount times the skill level. The change is added to the creature's Mod
 * values when the buff is applied and subtracted when it ends. Before the targets are processed,
 * IsBuff checks once whether any component is positive, and that single result picks the
 * "strengthened" or "weakened" message for every target.
 */
using UnityEngine;

public class BuffSkill : Skill {
	public Transform Action;
	public int Duration;
	public int DurationPerLevel;
	public CreatureState StatsBuff;
	public CreatureAttributes AttributeBuff;
	public CreatureResistances ResistanceBuff;
	public CreatureState StatsBuffPerLevel;
	public CreatureAttributes AttributeBuffPerLevel;
	public CreatureResistances ResistanceBuffPerLevel;

	/// <summary>
	/// Counts as a buff if any stat, attribute or resistance is positive; mixed values still count as
	/// a buff.
	/// </summary>
	private bool IsBuff(CreatureState buffState, CreatureAttributes buffAttributes, CreatureResistances buffResistance) {
		if( buffState.Attack > 0 || buffState.Defense > 0 || buffState.Dodge > 0 ) {
			return true;
		}
		for( int i = 0; i < (int)Attribute.Count; ++i ) {
			if( buffAttributes.GetAttribute( (Attribute)i ) > 0 ) {
				return true;
			}
		}
		for( int i = 0; i < (int)DamageTypes.Count; ++i ) {		
			if( buffResistance.GetResistance((DamageTypes)i) > 0 ) {
				return true;
			}
		}
		return false;
	}

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, System.Collections.Generic.List<Creature> targets) {
		base.Execute(manager, skillLevel, executor, targets);

		// For example, Duration 3 with DurationPerLevel 1 at level 2 lasts 3 + 1 * 2 = 5.
		int duration = Duration + DurationPerLevel * skillLevel;
		CreatureState buffState = StatsBuff + StatsBuffPerLevel * skillLevel;
		CreatureAttributes buffAttributes = AttributeBuff + AttributeBuffPerLevel * skillLevel;
		CreatureResistances buffResistance = ResistanceBuff + ResistanceBuffPerLevel * skillLevel;

		bool buff = IsBuff( buffState, buffAttributes, buffResistance );

		foreach (Creature target in targets) { 
			target.AddBuff( new Buff {
				Skill = Name,
				Duration = duration,
				OnApply = (b,c) => { 
					// The lambdas capture the same buffState, buffAttributes and buffResistance
					// values. That way OnEnd subtracts exactly what OnApply added, and the
					// creature's modifiers return to their earlier totals.
					c.ModStats += buffState;
					c.ModAttributes += buffAttributes;
					c.ModResistances += buffResistance;
					// UpdateStats is called after the Mod values change so the new totals are
					// recomputed.
					c.UpdateStats(); 
				},
				OnEnd = (b,c) => {
					c.ModStats -= buffState;
					c.ModAttributes -= buffAttributes;
					c.ModResistances -= buffResistance;
					c.UpdateStats();
					MessageLog.AddMessage( Name + " has expired on " + c.Name );
				},
				OnUpdate = (b,c) => {}
			});
			if (buff) {
				MessageLog.AddMessage( target.Name + " is strengthened" );
			} else {
				MessageLog.AddMessage( target.Name + " is weakened" );
			}
			if (null != Action) {
				SpawnAction(manager, executor, Action, target);
			}
		}
	}
}
