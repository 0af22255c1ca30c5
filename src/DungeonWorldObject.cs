/*
 * Places a dungeon on the world map, sets its level from its distance to the first town, and lets
 * a party inspect it and enter it. Entering builds the shared scene "Dungeon" generator from this
 * object's seed, level and style, or reloads a saved XML snapshot, then switches the game to
 * adventure mode. When the entering party's adventure ends, the result either marks the dungeon
 * cleared or snapshots its state for a later visit. Each turn, snapshots expire and cleared
 * dungeons respawn a little harder; no more than four snapshots are kept across the world.
 */
using System.Linq;
using System.Xml;
using UnityEngine;
using System.IO;
using System;

public class DungeonWorldObject : WorldObject {

    /// <summary>
    /// Index into Game.World.Parties of the party now inside, or -1 when none is; AdventureEnded
    /// compares against it.
    /// </summary>
    public int ActiveParty = -1;
    public int Seed;
    public int Level;
    public bool Cleared;
    public bool DestroyOnExit;
    public int TurnCleared;
    public int TurnCreated;

    bool m_interacting;
    /// <summary>
    /// Party level seen by the current dialog, or -1 when no party is present, which hides the Risk
    /// line.
    /// </summary>
    int m_interactingLevel = -1;
    /// <summary>
    /// XML snapshot of a left, uncleared dungeon; null means the next entry generates from Seed.
    /// </summary>
    string m_dungeonState;
    /// <summary>
    /// Live generator while a party is inside; DungeonExited sets it back to null.
    /// </summary>
    Dungeon m_dungeon;


    public DungeonWorldObject() {
    }

    public DungeonWorldObject( WorldObjectType type, Point pos ) : base(type, pos)  {
        Cleared = false;
        Seed = UnityEngine.Random.Range( 0, int.MaxValue );
        // The type's adjustment is added on top of the distance-based level, so a type can be
        // harder or easier than its location suggests.
        Level = CalculateLevelFromDistance( Position ) + DungeonType.DifficultyAdjustment;
        Debug.Log( "Dungeon " + Name + " at " + pos + " : LV " + Level );
    }

    WorldDungeonType DungeonType {
        get {
            return (WorldDungeonType)Type;
        }
    }


    /// <summary>
    /// The level is the distance from the first town, minus one, plus a random jitter in
    /// [-distribution, distribution), divided by distanceFactor and floored at 0. For example,
    /// distance 10 gives 9; a jitter of +1 makes 10, and 10/3 gives level 3.
    /// </summary>
    public static int CalculateLevelFromDistance( Point p, int distanceFactor, int distribution ) {
        float dist = Mathf.Sqrt( PointEx.DistanceSqr( Game.World.Towns.First().Position, p ) );
        dist--; // Towns tend to be around a fair bit, reduce the distance by a bit.
        dist += (UnityEngine.Random.value * 2.0f - 1.0f) * distribution;
        int level = (int)(dist / distanceFactor);

        return Mathf.Max(0,level);
    }

    public static int CalculateLevelFromDistance( Point p ) {
        return CalculateLevelFromDistance( p, 3, 2 );
    }

    protected void BuildDungeon() {
        TurnCreated = Game.World.Turn;

        // Seed, Level, Style and WorldPosition must all be set before BuildDungeon or LoadDungeon
        // reads them.
        Dungeon dungeonGenerator = GameObject.Find( "Dungeon" ).GetComponent<Dungeon>();
        WorldDungeonType type = Type as WorldDungeonType;
        dungeonGenerator.Seed = Seed;
        dungeonGenerator.Level = Level;
        dungeonGenerator.Style = type.Style;
        dungeonGenerator.WorldPosition = Position;
        // A saved snapshot takes priority over generation, so a re-entered dungeon resumes where
        // the party left it.
        if (m_dungeonState == null) {
            dungeonGenerator.BuildDungeon();
        } else {
            using (StringReader sr = new StringReader( m_dungeonState )) {
                XmlTextReader reader = new XmlTextReader( sr );
                dungeonGenerator.LoadDungeon( reader );
            }
        }

        // Record the dungeon we just built so we can get cleanup state when leaving.
        m_dungeon = dungeonGenerator;
    }

    public override bool WantInteraction( WorldParty party ) {
        return true;
    }

    string GetDangerLevel( int level, int partyLevel ) {
        // diff of 1 is High, 2 is Challenging, 3 or 4 is Deadly, and 5 or more is Impossible; any
        // negative diff is Low.
        int diff = level - partyLevel;
        if (diff < 0)
            return "Low";
        if (diff == 0)
            return "Moderate";
        if (diff <= 1)
            return "High";
        if (diff <= 2)
            return "Challenging";
        if (diff <= 4)
            return "Deadly";
        return "Impossible";
    }

    public override string Description {
        get {
            if (Cleared)
                return DungeonType.ClearDescription;

            if (m_interacting) {
                return Type.Description + "\n\nGoal   : " + MissionManager.GetMissionGoal( DungeonType.Mission ) +
                    "\nDanger : " + string.Join(string.Empty, Enumerable.ToArray(Enumerable.Repeat("X",Level+1))) +
                    (m_interactingLevel == -1 ? string.Empty : "\nRisk   : " + GetDangerLevel(Level,m_interactingLevel));
            }
            return base.Description;
        }
    }

    public void EnterDungeon( WorldParty party ) {
        Game.Party = party.Party;

        BuildDungeon();

        MissionManager missionManager = GameObject.Find( "AdventureManager" ).GetComponent<MissionManager>();
        missionManager.CurrentMission = ((WorldDungeonType)Type).Mission;

        Game.SetMode( GameMode.Adventure );
    }

    public override void BeginInteraction( WorldParty party ) {
        base.BeginInteraction( party );

        m_interactingLevel = -1;
        if (party != null)
            m_interactingLevel = party.Party.ActiveMembers.Sum( c => c.Level ) / 4;

        WorldUI ui = GameObject.Find( "WorldUI" ).GetComponent<WorldUI>();
        Transform obj = UnityEngine.Object.Instantiate( ui.WorldObjectUI ) as Transform;
        WorldObjectUI info = obj.GetComponent<WorldObjectUI>();
        info.WorldObject = this;
        // A cleared dungeon gets no Enter option; closing the dialog just restores the world UI.
        if (Cleared) {
            info.OnDone += (result) => {
                ui.enabled = true;
                m_interacting = false;
            };
        } else {
            info.OnDone = (result) => {
                if ("Enter" == result) {
                    // Remembered so that only this party's AdventureEnded call triggers
                    // DungeonExited.
                    ActiveParty = Game.World.Parties.IndexOf( party );
                    EnterDungeon( party );
                } else {
                    ui.enabled = true;
                    m_interacting = false;
                }
            };
            // Without an interacting party, the dialog has no Leave/Enter choices and works only
            // as information.
            if (InteractingParty != null) {
                info.Options = new string[] { "Leave", "Enter" };
                info.Icons = new GameUI.IconTypes[] { GameUI.IconTypes.Cancel, GameUI.IconTypes.Ok };
            }
        }
        m_interacting = true;
    }

    public void AdventureEnded( WorldParty party, AdventureResult result ) {
        if (ActiveParty != -1) {
            int pi = Game.World.Parties.IndexOf( party );
            // Adventures ended by any other party are ignored.
            if (ActiveParty == pi) {
                DungeonExited( party, result );
            }
        }
    }

    public override bool Interact() {
        WorldUI ui = GameObject.Find( "WorldUI" ).GetComponent<WorldUI>();
        // While a dialog is open, the world UI stays disabled and further interaction is refused.
        ui.enabled = !m_interacting;
        return !m_interacting;
    }

    public override void NextTurn() {
        base.NextTurn();
        // Snapshots older than 50 turns since the last build are thrown away; bumping Seed makes
        // the next build differ from the discarded layout.
        if (m_dungeonState != null && Game.World.Turn - TurnCreated > 50) {
            m_dungeonState = null;
            ++Seed;
        }

        // A ClearTime of 0 or less means the dungeon stays cleared. Otherwise it respawns with
        // Level raised by 1 or 2, because the integer Range excludes 3.
        if (Cleared && DungeonType.ClearTime > 0 && (Game.World.Turn - TurnCleared) > DungeonType.ClearTime) {
            Cleared = false;
            Icon = 0;
            Level += UnityEngine.Random.Range( 1, 3 );
            ++Seed;
        }
    }

    protected virtual void DungeonExited( WorldParty party, AdventureResult result ) {
        m_interacting = false;
        ActiveParty = -1;
        // Completion discards any snapshot. Every other result keeps the dungeon uncleared and
        // saves its live state, and a destroyed party is also removed from the world.
        if (result == AdventureResult.Completed) {
            Cleared = true;
            TurnCleared = Game.World.Turn;
            Icon = Cleared ? 1 : 0;
            m_dungeonState = null;
            if (DestroyOnExit) {
                Game.World.RemoveObject( this );
            }
        } else {
            if (result == AdventureResult.PartyDestroyed) {
                Game.World.DestroyParty( party );
                MessageLog.AddMessage( "Party defeated!", Color.red );
            }
            SaveDungeonState();
        }

        // Must run after SaveDungeonState, which reads m_dungeon.
        m_dungeon.DestroyDungeon();
        m_dungeon = null;
    }

    public override void ReadXml( System.Xml.XmlReader reader ) {
        base.ReadXml( reader );
        // Fields are read in exactly the order WriteXml writes them; changing one side breaks
        // loading old saves.
        Seed = reader.Read<int>();
        Level = reader.Read<int>();
        Cleared = reader.Read<bool>();
        DestroyOnExit = reader.Read<bool>();
        TurnCleared = reader.Read<int>();
        TurnCreated = reader.Read<int>();
        ActiveParty = reader.Read<int>();

        bool hasDungeon = reader.Read<bool>();
        if (hasDungeon) {
            // Read only when the flag was true; its content is the CDATA written by WriteXml.
            m_dungeonState = reader.ReadContentAsString();
        }
    }

    public override void WriteXml( System.Xml.XmlWriter writer ) {
        base.WriteXml( writer );
        writer.Write( Seed );
        writer.Write( Level );
        writer.Write( Cleared );
        writer.Write( DestroyOnExit );
        writer.Write( TurnCleared );
        writer.Write( TurnCreated );
        writer.Write( ActiveParty );
        // A party still inside counts as having state, so saving mid-adventure captures the live
        // dungeon.
        bool hasDungeon = null != m_dungeon || m_dungeonState != null;
        writer.Write( hasDungeon );
        if (hasDungeon) {
            // Dungeons save their state lazily when they are written.  If there is a
            // dungeon instance this state has not been saved yet, so do it now.
            if (null != m_dungeon)
                SaveDungeonState();

            writer.WriteCData( m_dungeonState );
        }
    }

    private void SaveDungeonState() {
        using (MemoryStream buf = new MemoryStream( 128 * 1024 )) {
            // UTF-8 without a byte-order mark, indented with three spaces, is the text that
            // BuildDungeon later feeds back through an XmlTextReader.
            XmlTextWriter writer = new XmlTextWriter( buf, new System.Text.UTF8Encoding( false ) );
            writer.Formatting = System.Xml.Formatting.Indented;
            writer.IndentChar = ' ';
            writer.Indentation = 3;
            m_dungeon.SaveDungeon( writer );
            writer.Flush();
            var bytes = buf.ToArray();
            string dungeonState = System.Text.Encoding.UTF8.GetString( bytes );
            m_dungeonState = dungeonState;
        }

        // Save space.  When more than 4 dungeon states are kept, drop the oldest one.
        // When it is re-entered it will be recreated.  In effect this causes it to refresh.
        var allDungeons = Game.World.Objects.Where( wo => wo is DungeonWorldObject && ((DungeonWorldObject)wo).m_dungeonState != null );
        if (allDungeons.Count() > 4) {
            // Aggregate keeps the object with the smallest TurnCreated, and ties resolve to the
            // later object in the list; it may pick this very dungeon and drop the snapshot just
            // saved.
            DungeonWorldObject newer = allDungeons.Aggregate( (c,d) => ((DungeonWorldObject)c).TurnCreated < ((DungeonWorldObject)d).TurnCreated ? c : d ) as DungeonWorldObject;
            newer.m_dungeonState = null;
            ++newer.Seed;
        }
    }
}
