/// <summary>
/// Inventory screen tabs, Stats and Equip; Count equals two.
/// </summary>
public enum InventoryTab
{
	Stats = 0,
	Equip,
	Count
}
