using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The running game: the world, the shared inventory, the mode the player is in, fame and the
/// statistics.
/// </summary>
public static class Game
{
    public static GameMode CurrentMode { get; private set; }
    public static World World;
    public static List<Item> Inventory = new List<Item>();

    /// <summary>
    /// The party in the dungeon, or the one whose inventory is open.
    /// </summary>
    public static Party Party { get; set; }

    public static int Fame;
    public static GameStats Stats = new GameStats();
    public static GameStats UniverseStats = GameStats.Lifetime();

    /// <summary>
    /// One level for each 100 fame.
    /// </summary>
    public static int FameLv
    {
        get { return Fame / 100; }
    }

    /// <summary>
    /// Each mode runs its own interface: the world map's, the town's, or the dungeon's turns. The
    /// scene objects stay active, since the other modes find them by name.
    /// </summary>
    public static void SetMode(GameMode mode)
    {
        CurrentMode = mode;
        Enable<WorldUI>("WorldUI", mode == GameMode.World);
        Enable<TownUI>("TownUI", mode == GameMode.Town);
        Enable<TurnManager>("AdventureManager", mode == GameMode.Adventure);
        Enable<MissionManager>("AdventureManager", mode == GameMode.Adventure);
        BroadcastMessage("GameModeChanged");
    }

    private static void Enable<T>(string objectName, bool enabled) where T : MonoBehaviour
    {
        GameObject go = GameObject.Find(objectName);
        if (go != null)
        {
            go.GetComponent<T>().enabled = enabled;
        }
    }

    /// <summary>
    /// A fresh world, ready to generate; the inventory, fame, quests and statistics start over.
    /// </summary>
    public static void NewGame()
    {
        World = new World();
        Inventory = new List<Item>();
        Party = null;
        Fame = 0;
        Stats = new GameStats();
        QuestManager.Quests.Clear();
    }

    /// <summary>
    /// Calls the method on every script of every active object in the scene.
    /// </summary>
    public static void BroadcastMessage(string message)
    {
        foreach (GameObject go in Object.FindSceneObjectsOfType(typeof(GameObject)))
        {
            go.SendMessage(message, SendMessageOptions.DontRequireReceiver);
        }
    }

    public static void AddFame(int amount)
    {
        Fame += amount;
    }

    public static void TreasureFound()
    {
        Stats.TreasuresFound++;
        UniverseStats.TreasuresFound++;
    }

    public static void HeroRecruited()
    {
        Stats.HeroesRecruited++;
        UniverseStats.HeroesRecruited++;
    }

    public static void QuestComplete()
    {
        Stats.QuestsCompleted++;
        UniverseStats.QuestsCompleted++;
    }
}
