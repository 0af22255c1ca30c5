/*
 * Runs a quest giver through a cycle of states: offering a mission, waiting for it to be done,
 * offering the reward, and idle. Accepting a mission spawns a one-use dungeon near the giver,
 * scaled to the party, registers a go-and-return quest to it, and fixes the reward. QuestComplete
 * advances the state from outside, and an idle timer in NextTurn brings back a new offer. Dialog
 * text, options and icons are all chosen from the current state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

public class QuestWorldObject : WorldObject {
    bool m_interacting;
    /// <summary>
    /// Turns left in Idle before a new mission is offered; it counts down only while Idle.
    /// </summary>
    int m_questTimer;
    QuestState m_state;
    TownResources m_rewardResources;
    List<Item> m_rewardItems;

    public QuestWorldObject() {
    }

    public QuestWorldObject( WorldObjectType type, Point pos )
        : base( type, pos ) {
        m_state = QuestState.HasMission;
        m_rewardItems = new List<Item>();
    }

    public override bool WantInteraction( WorldParty party ) {
        return true;
    }

    public override void BeginInteraction( WorldParty party ) {
        base.BeginInteraction( party );

        WorldUI ui = GameObject.Find( "WorldUI" ).GetComponent<WorldUI>();
        Transform obj = UnityEngine.Object.Instantiate( ui.WorldObjectUI ) as Transform;
        WorldObjectUI info = obj.GetComponent<WorldObjectUI>();
        info.WorldObject = this;
        info.OnDone = (result) => {
            ui.enabled = true;
            m_interacting = false;
            // Replies are acted on only when a party opened the dialog.
            if (party != null) {
                HandleQuestReply( result );
            }
        };
        bool hasParty = party != null;
        // The flag passed is whether a party is present, so Accept/Refuse appear only with a party
        // and only in HasMission or Completed.
        info.Options = GetMissionOptions( hasParty );
        info.Icons = GetMissionIcons( hasParty );
        m_interacting = true;
    }

    public override string Description {
        get {
            return GetMissionText( m_interacting );
        }
    }

    private string GetMissionText( bool interacting ) {
        WorldQuestType type = (WorldQuestType)Type;
        switch (m_state) {
            case QuestState.Idle:
            default:
                return type.TextIdle;

            case QuestState.HasMission:
                if (interacting)
                    return type.TextHasMission;

                else
                    return type.TextHasMissionInfo;

            // HasQuest returns the same text whether or not a dialog is open.
            case QuestState.HasQuest:
                return type.TextHasQuest;

            case QuestState.Completed:
                if (interacting) {
                    return type.TextReward + "\n\nDo you accept the reward?\n" + GameUIEx.GetTreasureDescription( m_rewardResources, m_rewardItems, 0 );
                } else {
                    return type.TextRewardInfo;
                }
        }
    }

    private string[] GetMissionOptions( bool interacting ) {
        if (interacting) {
            switch (m_state) {
                case QuestState.HasMission:
                    return new string[] { "Refuse", "Accept" };

                case QuestState.Completed:
                    return new string[] { "Refuse", "Accept" };
            }
        }
        return null;
    }

    private GameUI.IconTypes[] GetMissionIcons( bool interacting ) {
        if (interacting) {
            switch (m_state) {
                case QuestState.HasMission:
                    return new GameUI.IconTypes[] { GameUI.IconTypes.Cancel, GameUI.IconTypes.Ok };

                case QuestState.Completed:
                    return new GameUI.IconTypes[] { GameUI.IconTypes.Cancel, GameUI.IconTypes.Ok };
            }
        }
        return null;
    }

    private void HandleQuestReply( string result ) {
        WorldQuestType type = (WorldQuestType)Type;
        if (m_state == QuestState.HasMission) {
            if ("Accept" == result) {
                m_state = QuestState.HasQuest;

                // Level is the ceiling of a quarter of the summed living members' levels. For
                // example, levels 3, 3, 3 and 2 sum to 11, and 11/4 = 2.75 rounds up to 3. The
                // offset (3-1)/2 = 1, and on a world 100 wide the distance is 4 + 1*3 = 7 tiles.
                float partyLevel = InteractingParty.Party.LivingMembers.Sum( c => c.Level );
                int level = Mathf.CeilToInt( partyLevel / 4 );
                // The offset stays between 0 and 4, and a level of 0 gives 0 because integer
                // division truncates -1/2 to 0. It picks both the dungeon distance and the reward
                // tier.
                int contentOffset = Mathf.Clamp( ( level - 1 ) / 2, 0, 4 );
                int distance = 4 + contentOffset * (int)Mathf.Sqrt( Game.World.Width / 10 );
                Point pos = Game.World.FindEmptyTile( Position, distance );
                DungeonWorldObject o = (DungeonWorldObject)Game.World.AddObject( WorldObject.CreateObject( type.DungeonType, pos ) );
                o.Level = Mathf.Max( 0, level );
                // The spawned dungeon removes itself once cleared, so each mission is one-use.
                o.DestroyOnExit = true;

                // Create the quest
                QuestManager.CreateQuest(
                    new Quest() {
                        Type = QuestType.GoAndReturn,
                        Start = Position,
                        End = pos,
                    }
                );

                // Contents is indexed by the same 0 to 4 offset, so it needs an entry for each
                // offset reached.
                m_rewardResources = type.Contents[contentOffset];
                m_rewardItems = new List<Item>();
                m_rewardItems.Add( ItemGenerator.GenerateRandomItem( contentOffset, 1.0f ) );
            }
        } else if (m_state == QuestState.Completed) {
            // Reported on either reply; only Accept pays out and moves to Idle, while Refuse
            // leaves the reward on offer.
            QuestManager.MissionComplete( Position );
            if ("Accept" == result) {
                Game.World.Resources += m_rewardResources;
                Game.Inventory.AddRange( m_rewardItems );
                m_state = QuestState.Idle;
            }
        }
    }

    public override bool Interact() {
        WorldUI ui = GameObject.Find( "WorldUI" ).GetComponent<WorldUI>();
        ui.enabled = !m_interacting;
        return !m_interacting;
    }

    public override void QuestComplete( Quest q ) {
        Icon = 0;
        // HasQuest becomes Completed; a second call in Completed goes to Idle and starts an 8 to
        // 14 turn timer, since the upper bound of the integer Range is excluded. Calls in Idle or
        // HasMission throw.
        switch (m_state) {
            case QuestState.HasQuest:
                m_state = QuestState.Completed;
                break;
            case QuestState.Completed:
                m_state = QuestState.Idle;
                Icon = 1;
                // set a timer to ask for another quest in a few turns
                m_questTimer = UnityEngine.Random.Range( 8, 15 );
                break;
            default:
                throw new Exception( "Bad m_state " + m_state );
        }
    }

    public override void NextTurn() {
        base.NextTurn();
        if (m_state == QuestState.Idle) {
            --m_questTimer;
            // The offer returns on the turn the counter drops below 0, not when it reaches 0.
            if (m_questTimer < 0) {
                m_state = QuestState.HasMission;
                Icon = 0;
            }
        }
    }

    public override void ReadXml( System.Xml.XmlReader reader ) {
        base.ReadXml( reader );

        // Read order matches WriteXml; reward items are stored as strings through the item
        // generator.
        m_state = reader.Read<QuestState>();
        m_questTimer = reader.Read<int>();
        m_rewardResources = reader.Read<TownResources>();
        List<string> items = reader.Read<List<string>>();
        m_rewardItems = items.ConvertAll<Item>( item => ItemGenerator.DeserializeItem( item ) );
    }

    public override void WriteXml( System.Xml.XmlWriter writer ) {
        base.WriteXml( writer );

        writer.Write( m_state );
        writer.Write( m_questTimer );
        writer.Write( m_rewardResources );
        List<string> items = m_rewardItems.ConvertAll<string>( item => ItemGenerator.SerializeItem( item ) );
        writer.Write( items );
    }
}
