using System;

/// <summary>
/// Terrains for world tiles
/// </summary>
[Serializable]
public enum TerrainType
{
	Water,
	Grass,
	Sand,
	Hills,
	Mountains,
	Forest,
	Swamp,
	Void,
    /// <summary>
    /// Count holds the number of terrains listed above and must stay last.
    /// </summary>
    Count
}
