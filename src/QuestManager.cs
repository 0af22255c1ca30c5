using System.Collections.Generic;

/// <summary>
/// The open quests. A mission done at a quest's dungeon (its End) or reported back to its giver
/// (its Start) goes to the giver's QuestComplete; a report to the giver closes the quest.
/// </summary>
public static class QuestManager
{
    public static List<Quest> Quests = new List<Quest>();

    public static void CreateQuest(Quest q)
    {
        Quests.Add(q);
    }

    /// <summary>
    /// Nothing happens at a place that no quest names.
    /// </summary>
    public static void MissionComplete(Point position)
    {
        Quest q = Quests.Find(quest => quest.End == position || quest.Start == position);
        if (q == null)
        {
            return;
        }
        if (q.Start == position)
        {
            Quests.Remove(q);
        }
        WorldObject giver = Game.World.FindObject(q.Start);
        if (giver != null)
        {
            giver.QuestComplete(q);
        }
    }
}
