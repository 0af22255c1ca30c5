/// <summary>
/// A task given at Start and done at End.
/// </summary>
public class Quest
{
    public QuestType Type;
    public Point Start;
    public Point End;
}
