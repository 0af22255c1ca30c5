/*
 * Defines weapons and their classes, and modifiers that also set a weapon's damage type.
 */
using UnityEngine;

public class Weapon : EquippableItem
{
    public WeaponClass WeaponClass;
    public DamageTypes DamageType;

    public override string GetIconType()
    {
        return "icon_" + WeaponClass.name.ToLower();
    }
}

public class WeaponClass : ScriptableObject 
{
    public BattleAction Attack;
    public BattleAction Miss;
}

public class WeaponModifier : EquipmentModifier
{
	public DamageTypes DamageType;

    public override void ApplyEffect(EquippableItem item)
    {
        base.ApplyEffect(item);
        // The cast throws unless the item is a Weapon, and the last modifier applied sets the
        // damage type.
        Weapon weapon = (Weapon)item;
        weapon.DamageType = DamageType;
    }
}
