/// <summary>
/// A pile of resources; one of Contents is picked.
/// </summary>
public class WorldTreasureType : WorldObjectType
{
    public TownResources[] Contents;
}
