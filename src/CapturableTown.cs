/*
 * A world town starts unowned, with Alliance taken from its outpost type. It cycles through
 * quests: accepting a mission spawns a dungeon and a go-and-return quest, and completion raises
 * Alliance. It becomes owned once Alliance reaches 100, and changes made through AdjustAlliance
 * are mirrored onto an optional enemy town with the opposite sign. Every 8 turns a positive
 * Alliance decays by one, which can end ownership, and a strongly negative one recovers by one.
 * Alliance, enemy index and quest state are saved after the base town data.
 */
using System;
using UnityEngine;
using System.Linq;
using Random = UnityEngine.Random;

/*
 * CapturableTown - A town that can be captured by defeating the monsters that control it
 */
public class CapturableTown : Town
{
  /// <summary>
  /// Nothing clamps this value; it can pass either bound.
  /// </summary>
  public int Alliance = 0;  // -100 (hostile) to 100 (allied)

  /// <summary>
  /// True while the mission dialog is open; Interact refuses a second interaction until OnDone
  /// clears it.
  /// </summary>
  bool m_interacting = false;  // If we are in the process of interacting with the user
  QuestState m_state = QuestState.HasMission;

  /// <summary>
  /// Index into Game.World.Towns, or -1 for no enemy; the town at that index must be a
  /// CapturableTown.
  /// </summary>
  public int EnemyIndex = -1;

  public CapturableTown() { }
  public CapturableTown(WorldTownType type, Point pos)
    : base(type, pos)
  {
    Owned = false;
    Alliance = OutpostType.Friendliness;
  }

  private WorldOutpostType OutpostType
  {
    get
    {
      return (WorldOutpostType)Type;
    }
  }

  public CapturableTown EnemyTown
  {
    get
    {
      return (EnemyIndex == -1) ? null : (CapturableTown)Game.World.Towns.ElementAt(EnemyIndex);
    }
  }

  // Send a quest to the player
  // The UI will generate when this quest has been accepted
  public override void NextTurn()
  {
    base.NextTurn();

    if (Game.World.Turn % 8 == 0)
    {
      // Every 8 turns a positive alliance decays a little
      if (Alliance > 0)
      {
        // An owned town at 104 drops to 103 and warns; at 100 it drops to 99 and stops being an
        // ally. The direct call leaves any enemy town unchanged.
        AdjustAllianceDirect(-1);

        if (Owned)
        {
          // Below 100 we are no longer allied
          if (Alliance < 105)
          {
            if (Alliance < 100)
            {
              Owned = false;
              MessageLog.AddMessage(Name + " is no longer an ally", Color.yellow);
            }
            else
            {
              MessageLog.AddMessage("You are losing influnce with " + Name, Color.yellow);
            }
          }
        }
      }
      else if (Alliance < -50)
      {
        // Moves back toward -50 by one each cycle; values from -50 up to 0 do not change.
        AdjustAllianceDirect(+1);             // We will eventually recover relationship
      }
    }
  }

  // Handle quest giving
  public override bool Interact()
  {
    // Owned towns are entered like any other town
    if (Owned)
    {
      return base.Interact();
    }

    // An unowned town accepts an interaction only when no dialog is open.
    return !m_interacting;
  }

  // Open the interaction UI
  public override void BeginInteraction(WorldParty party)
  {
    // The base runs first, so owned towns get the normal town interaction and stop here.
    base.BeginInteraction(party);

    if (Owned)
    {
      return;
    }

    WorldUI ui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
    Transform newUI = (UnityEngine.Object.Instantiate(ui.WorldObjectUI) as Transform);
    WorldObjectUI worldObjectUI = newUI.GetComponent<WorldObjectUI>();
    worldObjectUI.WorldObject = this;
    worldObjectUI.OnDone += (string result) =>
    {
      ui.enabled = true;
      m_interacting = false;
      if (party != null)
      {
        // The reply is handled only when a party is present; with no party the dialog only shows
        // information.
        HandleQuestReply(result);
      }
    };
    // Options and icons pair up by index: Refuse with Cancel, Accept with Ok. Both are null unless
    // a party is present and a mission is on offer.
    worldObjectUI.Options = GetMissionOptions(party != null);
    worldObjectUI.Icons = GetMissionIcons(party != null);
    ui.enabled = false;
    m_interacting = true;
  }

  // Mission options
  private string[] GetMissionOptions(bool interacting)
  {
    if (interacting)
    {
      switch (m_state)
      {
      case QuestState.HasMission:
        return (new string[] { "Refuse", "Accept" });
      }
    }
    return null;
  }

  private GameUI.IconTypes[] GetMissionIcons(bool interacting)
  {
    if (interacting)
    {
      switch (m_state)
      {
      case QuestState.HasMission:
        return (new GameUI.IconTypes[] { GameUI.IconTypes.Cancel, GameUI.IconTypes.Ok });
      }
    }
    return null;
  }

  // Different levels of alliance
  public static TownAllianceLevel GetAllianceLevel(int alliance)
  {
    // Allied from 100, Friendly 70–99, Liked 30–69, Neutral -29 to 29, Disliked -30 to -69, Hated
    // -70 to -99, Hostile from -100.
    if (alliance >= 100)
    {
      return TownAllianceLevel.Allied;
    }
    else if (alliance >= 70)
    {
      return TownAllianceLevel.Friendly;
    }
    else if (alliance >= 30)
    {
      return TownAllianceLevel.Liked;
    }
    else if (alliance <= -100)
    {
      return TownAllianceLevel.Hostile;
    }
    else if (alliance <= -70)
    {
      return TownAllianceLevel.Hated;
    }
    else if (alliance <= -30)
    {
      return TownAllianceLevel.Disliked;
    }
    return TownAllianceLevel.Neutral;
  }

  public static string GetRelationship(int alliance)
  {
    return GetAllianceLevel(alliance).ToString();
  }

  // Adjust alliance by delta
  public void AdjustAlliance(int delta)
  {
    AdjustAllianceDirect(delta);
    CapturableTown enemy = EnemyTown;
    if (enemy != null)
    {
      // The enemy is changed directly, so the change does not pass back to this town.
      enemy.AdjustAllianceDirect(-delta);
    }
  }

  public void AdjustAllianceDirect(int delta)
  {
    TownAllianceLevel oldLevel = GetAllianceLevel(Alliance);
    Alliance += delta;
    TownAllianceLevel newLevel = GetAllianceLevel(Alliance);
    if (oldLevel != newLevel)
    {
      // The colour compares positions in TownAllianceLevel's declaration order, and Hostile is
      // always red; a message appears only when the level changes.
      Color c = (oldLevel < newLevel) ? Color.green : Color.yellow;
      if (newLevel == TownAllianceLevel.Hostile)
      {
        c = Color.red;
      }
      MessageLog.AddMessage("Town " + Name + " is now " + GetRelationship(Alliance), c);
    }
  }

  // A quest is complete
  public override void QuestComplete(Quest q)
  {
    switch (m_state)
    {
    case QuestState.HasQuest:
      // The first completion only marks the quest done; the alliance reward comes on the next
      // call, in the Completed state.
      m_state = QuestState.Completed;
      break;
    case QuestState.Completed:
    {
      // Unity's integer Random.Range excludes its maximum: with Helpfulness 10, the gain is 5 to
      // 19.
      AdjustAlliance(Random.Range(OutpostType.Helpfulness / 2, OutpostType.Helpfulness * 2));
      if (Alliance >= 100)
      {
        Owned = true;
        m_state = QuestState.Idle;

        // Set new heros for recruiting
        foreach(Building b in Buildings)
        {
          if (b is BuildingTownHall)
          {
            BuildingTownHall townHall = b as BuildingTownHall;
            townHall.SelectHeroes();
          }
        }
      }
      else
      {
        m_state = QuestState.HasMission;
      }
    }
    break;
    default:
      // Idle and HasMission are not valid states for completing a quest.
      throw new Exception("Bad m_state " + m_state);
    }
  }

  private void HandleQuestReply(string result)
  {
    if (m_state == QuestState.HasMission)
    {
      if ("Accept" == result)
      {
        m_state = QuestState.HasQuest;
        // The dungeon is placed 4 to 11 tiles from the town.
        int dist = 4 + Random.Range(0, 8);

        // Create a target for the party to find
        Point pos = Game.World.FindEmptyTile(Position, dist);
        DungeonWorldObject dungeon = Game.World.AddObject(WorldObject.CreateObject(OutpostType.DungeonType, pos))
                                     as DungeonWorldObject;
        int level = DungeonWorldObject.CalculateLevelFromDistance(Position) + OutpostType.DifficultyAdjustment;
        // Strong feelings either way make the dungeon harder: Alliance 85 or -85 adds 2 levels,
        // and 45 adds 1.
        int power = Mathf.Abs(Alliance) / 40;
        level += power;
        dungeon.Level = level;
        // The dungeon is marked to be destroyed on exit, so each accepted mission places a new
        // one.
        dungeon.DestroyOnExit = true;
        
        Quest q = new Quest
        {
          Type = QuestType.GoAndReturn,
          Start = Position,
          End = pos
        };
        QuestManager.CreateQuest(q);
      }
    }
    else if (m_state == QuestState.Completed)
    {
      // A reply in the Completed state reports the finished mission for this position to the quest
      // manager.
      QuestManager.MissionComplete(Position);
    }
  }

  private string BaseDescription()
  {
    switch (m_state)
    {
    case QuestState.Idle:
      return base.Description;
    case QuestState.HasQuest:
      return OutpostType.QuestInProgress;
    case QuestState.HasMission:
      // The full quest text is shown to a party in the town; without one the shorter info text is
      // used.
      return (InteractingParty != null) ? OutpostType.QuestText : OutpostType.QuestTextInfo;
    case QuestState.Completed:
      return (InteractingParty != null) ? 
        ((Alliance >= 100) ? OutpostType.QuestRewardText : OutpostType.QuestRewardTextImproved) : 
        OutpostType.QuestRewardTextInfo;
    }
    return base.Description;
  }

  private string RelationshipDescription()
  {
    return ("Relationship: " + GetRelationship(Alliance));
  }

  private string EnemyDescription()
  {
    if (EnemyIndex != -1)
    {
      return ("Enemy: " + EnemyTown.Name);
    }
    // Without an enemy, the last line of the description is left empty.
    return string.Empty;
  }

  // Display relationship
  public override string Description
  {
    get
    {
      return (BaseDescription() + "\n\n" + RelationshipDescription() + "\n" + EnemyDescription());
    }
  }

  public override void ReadXml(System.Xml.XmlReader reader)
  {
    base.ReadXml(reader);
    // Read after the base fields, in the order WriteXml writes them.
    Alliance = reader.Read<int>();
    EnemyIndex = reader.Read<int>();
    m_state = reader.Read<QuestState>();
  }

  public override void WriteXml(System.Xml.XmlWriter writer)
  {
    base.WriteXml(writer);
    writer.Write(Alliance);
    writer.Write(EnemyIndex);
    writer.Write(m_state);
  }
}
