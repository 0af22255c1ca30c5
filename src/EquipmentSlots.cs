/// <summary>
/// Seven equipment slots (armour, both hands, accessory); the trailing Count equals seven and can
/// size slot arrays.
/// </summary>
public enum EquipmentSlots
{
    Head,
    Torso,
    Hands,
    Feet,

    MainHand,
    OffHand,

    Accessory,
    Count,
}
