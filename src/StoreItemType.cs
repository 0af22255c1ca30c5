/// <summary>
/// Types of store items
/// </summary>
public enum StoreItemType
{
    /// <summary>
    /// None is the zero value, so an unset item type reads as None.
    /// </summary>
    None,
    Armor,
    Weapon
}
