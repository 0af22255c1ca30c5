public class WorldDungeonType : WorldObjectType
{
    public int DifficultyAdjustment;
    public DungeonStyle Style;
    public MissionType Mission;
    public string ClearDescription;
    /// <summary>
    /// Turns until a cleared dungeon fills again; 0 or less keeps it cleared.
    /// </summary>
    public int ClearTime;
}
