/*
 * Counts down turns and then turns its own tile into void. Any party standing there is sent to the
 * first town, another void is spawned, the terrain and tile are overwritten, the object is marked
 * dead, and an alert is posted.
 */
using System.Linq;
using UnityEngine;

public class VoidWorldObject : WorldObject {

    int m_counter;

    public VoidWorldObject() {
    }

    public VoidWorldObject( WorldObjectType type, Point pos )
        : base( type, pos ) {
        // With 10, the collapse happens on the eleventh NextTurn, when the counter first drops
        // below 0.
        m_counter = 10;
    }

    public override void NextTurn() {
        base.NextTurn();
        --m_counter;
        if (m_counter < 0) {
            bool found;
            // After each disassembly the scan starts again from the first party, until a full pass
            // finds no party on this tile.
            do {
                found = false;
                foreach (WorldParty party in Game.World.Parties) {
                    if (party.Position == Position) {
                        Game.World.DisassembleParty( party, Game.World.Towns.First() );
                        found = true;
                        break;
                    }
                }
            } while (found);
            Game.World.SpawnVoid();
            Game.World.Terrain[Position] = (byte)TerrainType.Void;
            // The void terrain and tile value 255 are both written.
            Game.World.Tiles[Position] = 255;
            // Marks this object as no longer alive after it claims the tile.
            Alive = false;
            Game.World.Events.Add( new NotificationWorldEvent( Position, WorldEventType.Alert, "This land has been claimed by the void." ) );
        }
    }

    public override void Draw( HexTileRenderer renderer ) {
        base.Draw( renderer );
    }

    public override void ReadXml( System.Xml.XmlReader reader ) {
        base.ReadXml( reader );
        m_counter = reader.Read<int>();
    }

    public override void WriteXml( System.Xml.XmlWriter writer ) {
        base.WriteXml( writer );
        writer.Write( m_counter );
    }
}
