/*
 * Sells a buried treasure for 500, 1000 or 2500 gold. Paying rolls a random tier, places a
 * treasure object some distance away, and posts a map alert there. The guild then refuses
 * interaction until more than 10 turns have passed.
 */
using System;
using System.Xml;
using UnityEngine;

public class ThievesGuildWorldObject : WorldObject {
    public bool Cleared;
    public int TurnCleared;
    bool m_interacting;

    public ThievesGuildWorldObject() {
    }

    public ThievesGuildWorldObject( WorldObjectType type, Point pos )
        : base( type, pos ) {

    }

    public override bool WantInteraction( WorldParty party ) {
        // A cleared guild does not ask for interaction, so parties pass by it until it resets.
        return !Cleared;
    }

    public override void BeginInteraction( WorldParty party ) {
        base.BeginInteraction( party );

        WorldUI ui = GameObject.Find( "WorldUI" ).GetComponent<WorldUI>();
        Transform obj = UnityEngine.Object.Instantiate( ui.WorldObjectUI ) as Transform;
        WorldObjectUI objectUI = obj.GetComponent<WorldObjectUI>();
        objectUI.WorldObject = this;
        objectUI.Options = new string[] { "Cancel", "500", "1000", "2500" };
        objectUI.Icons = new GameUI.IconTypes[] { GameUI.IconTypes.Cancel, GameUI.IconTypes.Invalid, GameUI.IconTypes.Invalid, GameUI.IconTypes.Invalid };
        int[] costs = new int[] { 0, 500, 1000, 2500 };
        // Each option is enabled only if current gold covers its cost; Cancel costs 0, so it stays
        // enabled.
        objectUI.OptionsEnabled = Array.ConvertAll( costs, v => Game.World.Resources.Gold >= v );

        objectUI.OnDone = (result) => {
            ui.enabled = true;
            m_interacting = false;
            if ("Cancel" != result) {
                // The option's index doubles as the tier seed and as the index into costs, so
                // Options and costs must stay aligned.
                int index = Array.IndexOf( objectUI.Options, result );
                // Tier = option index, squared, then a random level below it: 500 can only
                // give 1, 1000 gives 1 to 3, 2500 gives 1 to 8.
                int level = index;
                level *= level;
                level = UnityEngine.Random.Range( 1, level );
                Game.World.Resources.Gold -= costs[index];

                // About one time in three the quality is 0. With quality 0, distance is exactly 4,
                // and the treasure constructor then rolls no gold and no item.
                int quality = UnityEngine.Random.value < 0.333f ? 0 : level;
                // Range excludes its upper bound, so quality 3 gives a distance of 7 to 12.
                int distance = 4 + UnityEngine.Random.Range(quality,3*quality);
                Point pos = Game.World.FindEmptyTile( Position, distance );
                Game.World.Events.Add( new NotificationWorldEvent( pos, WorldEventType.Alert, "Your treasure lies here." ) );
                Game.World.AddObject( new TreasureWorldObject( WorldObjectType.FindType( "Treasure" ), pos, quality ) );

                Cleared = true;
                TurnCleared = Game.World.Turn;
                Icon = Cleared ? 1 : 0;
            }
        };
        m_interacting = true;
    }

    public override string Description {
        get {
            if (m_interacting)
                return Type.InteractiveDescription;

            return base.Description;
        }
    }

    public override void NextTurn() {
        base.NextTurn();
        // Reset if cleared
        if (Cleared && Game.World.Turn - TurnCleared > 10) {
            Cleared = false;
            Icon = 0;
        }
    }

    public override bool Interact() {
        WorldUI ui = GameObject.Find( "WorldUI" ).GetComponent<WorldUI>();
        ui.enabled = !m_interacting;

        return !m_interacting;
    }

    public override void ReadXml( XmlReader reader ) {
        base.ReadXml( reader );

        Cleared = reader.Read<bool>();
        TurnCleared = reader.Read<int>();

    }

    public override void WriteXml( XmlWriter writer ) {
        base.WriteXml( writer );

        writer.Write( Cleared );
        writer.Write( TurnCleared );
    }
}
