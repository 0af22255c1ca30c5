/// <summary>
/// The size and seed of a world to generate.
/// </summary>
public class WorldGeneratorSettings
{
    public int Width;
    public int Height;
    public int Seed;

    public WorldGeneratorSettings(GameWorldSize size)
    {
        Point dimensions = GameWorldSettings.GetWorldDimensions(size);
        Width = dimensions.X;
        Height = dimensions.Y;
    }
}
