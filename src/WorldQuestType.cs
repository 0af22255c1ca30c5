/// <summary>
/// A quest giver; Contents holds the reward of each of the five difficulty tiers.
/// </summary>
public class WorldQuestType : WorldObjectType
{
    public string TextIdle;
    public string TextHasMission;
    public string TextHasMissionInfo;
    public string TextHasQuest;
    public string TextReward;
    public string TextRewardInfo;
    public WorldDungeonType DungeonType;
    public TownResources[] Contents;
}
