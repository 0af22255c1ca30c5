/// <summary>
/// Front or rear battle row, with None = -1 below the first real row.
/// </summary>
public enum BattleRow
{
	None = -1,
    Front,
    Rear
}
