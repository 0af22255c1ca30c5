/*
 * Adds fixed stat, attribute and resistance bonuses through the passive hooks. The bonuses do not
 * scale with skill level.
 */
using UnityEngine;

public class PassiveBuffSkill : PassiveSkill {
	public CreatureState StatsBuff;
	public CreatureAttributes AttributeBuff;
	public CreatureResistances ResistanceBuff;
	
	public override CreatureState ApplyToStats(CreatureState stats) {
		return stats + StatsBuff;
	}
	
	public override CreatureAttributes ApplyToAttributes(CreatureAttributes attr) {
		return attr + AttributeBuff;
	}
	
	public override CreatureResistances ApplyToResistances(CreatureResistances resist) {
		return resist + ResistanceBuff;
	}
}
