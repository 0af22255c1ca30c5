/// <summary>
/// Names world objects: a made-up place name of two or three syllables before the kind of place,
/// as in "Darvik Cave".
/// </summary>
public static class NameGenerator
{
    private static readonly string[] s_first = { "Al", "Bor", "Cal", "Dar", "El", "Fen", "Gar", "Hal", "Ir", "Kel", "Lor", "Mor", "Nor", "Ost", "Ral", "Sar", "Tor", "Ul", "Val", "Wen" };
    private static readonly string[] s_middle = { "a", "e", "i", "o", "u", "an", "en", "is", "or" };
    private static readonly string[] s_last = { "dor", "ford", "gard", "heim", "mere", "mont", "vik", "wald", "wick", "ton" };

    public static string GenerateName(WorldObjectType type)
    {
        string name = s_first.FromArray();
        if (UnityEngine.Random.value < 0.5f)
        {
            name += s_middle.FromArray();
        }
        return name + s_last.FromArray() + " " + type.Name;
    }
}
