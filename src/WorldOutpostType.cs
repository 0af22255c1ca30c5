/// <summary>
/// A town that starts out unfriendly, gives quests and joins the player at full alliance.
/// </summary>
public class WorldOutpostType : WorldTownType
{
    public int Friendliness;
    public int Helpfulness;
    public int DifficultyAdjustment;
    public WorldDungeonType DungeonType;
    public string QuestText;
    public string QuestTextInfo;
    public string QuestInProgress;
    public string QuestRewardText;
    public string QuestRewardTextImproved;
    public string QuestRewardTextInfo;
}
