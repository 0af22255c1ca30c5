using UnityEngine;

public class WorldTownType : WorldObjectType
{
    public TerrainType BaseTerrain;
    /// <summary>
    /// Where each lot's building stands in the town view; lot 0 is the town hall.
    /// </summary>
    public Vector3[] LotPositions;
    public BuildingType TownHall;
    public Transform Background;
}
