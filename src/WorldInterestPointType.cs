/// <summary>
/// Types of world object
/// </summary>
public enum WorldInterestPointType
{
    /// <summary>
    /// Town is the zero value and the default type.
    /// </summary>
    Town,
    Tower,
    Mine,
    Interest,
    Treasure,
    Outpost
}
