/*
 * Equipment kinds as bit flags with combinations: Equipment is Weapon|Armor, and Any covers all
 * three.
 */
using System;

[Serializable]
[Flags]
public enum EquipmentModifierType
{
    None = 0,
    Weapon = 1,
    Armor = 1 << 1,
    Accessory = 1 << 2,
    Equipment = Weapon | Armor,
    WeaponOrAccessory = Weapon | Accessory,
    Any = Weapon | Armor | Accessory
}
