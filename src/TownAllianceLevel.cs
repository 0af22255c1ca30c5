/// <summary>
/// The level of the allegiance between a town and a player
/// </summary>
public enum TownAllianceLevel
{
	/// <summary>
	/// Values rise from Hostile to Allied, so numeric comparisons follow this order.
	/// </summary>
	Hostile,
	Hated,
	Disliked,
	Neutral,
	Liked,
	Friendly,
	Allied
}
