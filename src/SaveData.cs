/// <summary>
/// The form of saved games; a save of another version is not read.
/// </summary>
public static class SaveData
{
    public const int Version = 1;
}
