/// <summary>
/// Battle placement made of a row, flag-based side position, and a SingleRow flag.
/// </summary>
public struct BattleSlot
{
    public bool        SingleRow;
    public BattleRow   Row;
    public BattlePosition Position;
}
