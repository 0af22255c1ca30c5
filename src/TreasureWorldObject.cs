/*
 * Holds gold, crystal and items on the map, which a party picks up automatically when it arrives.
 * The contents are rolled once at creation, either from the type scaled by distance to the first
 * town or from a given quality. Confirming the dialog adds everything to the world resources and
 * inventory and removes the object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

public class TreasureWorldObject : WorldObject {

    bool m_interacting;
    TownResources m_contents;
    List<Item> m_items;

    public TreasureWorldObject() {
    }

    public TreasureWorldObject( WorldObjectType type, Point pos )
        : base( type, pos ) {
        m_contents = ((WorldTreasureType)Type).Contents.FromArray();
        m_items = new List<Item>();
        // Only types whose contents include gold are rescaled. The new resources hold gold alone,
        // so any crystal from the type is dropped.
        if (m_contents.Gold != 0) {
            float dist = (Game.World.Towns.First().Position.ToVector2() - pos.ToVector2()).magnitude;
            // For example, distance 10 gives level 1 + 2 = 3 and value 600. Range(300, 900) then
            // returns 300 to 899 gold, and a possible item is rolled at level 3/2 = 1.
            int level = 1 + (int)(dist / 4.0f);
            int value = level * 200;
            int random = Random.Range( value / 2, value * 3 / 2 );
            m_contents = new TownResources() { Gold = random };
            if (Random.value < 0.5f) {
                // The item quality factor lies between 0.375 and 0.9375, which is 0.75 times 0.5
                // to 1.25.
                Item i = ItemGenerator.GenerateRandomItem( level / 2, 0.75f * (0.5f + Random.value * 0.75f) );
                m_items.Add( i );
            }
        }
    }

    public TreasureWorldObject( WorldObjectType type, Point pos, int quality )
        : base( type, pos ) {
        m_items = new List<Item>();
        // Quality 0 gives Range(0, 0), which is 0 gold, and the quality > 0 check then skips the
        // item.
        int value = quality * 200;
        int random = Random.Range( value / 2, value * 3 / 2 );
        m_contents = new TownResources() { Gold = random };
        if (quality > 0 && Random.value < 0.5f) {
            Item i = ItemGenerator.GenerateRandomItem( quality / 2, 0.75f * (0.5f + Random.value * 0.75f) );
            m_items.Add( i );
        }
    }

    public override string Description {
        get {
            if (m_items.Count == 0 && m_contents.Crystal == 0 && m_contents.Gold == 0)
                return "Empty!";
            return base.Description + "\n\n" + GameUIEx.GetTreasureDescription( m_contents, m_items, 0 );
        }
    }

    public override bool WantInteraction( WorldParty party ) {
        return null != party;
    }

    public override void BeginInteraction( WorldParty party ) {
        base.BeginInteraction( party );

        WorldUI ui = GameObject.Find( "WorldUI" ).GetComponent<WorldUI>();
        Transform obj = UnityEngine.Object.Instantiate( ui.WorldObjectUI ) as Transform;
        WorldObjectUI info = obj.GetComponent<WorldObjectUI>();
        info.WorldObject = this;
        info.OnDone = (result) => {
            // Only an "Ok" reply pays out and removes the object; any other reply leaves
            // m_interacting and the world UI unchanged.
            if ("Ok" == result) {
                ui.enabled = true;
                m_interacting = false;

                Game.World.Resources += m_contents;
                Game.Inventory.AddRange( m_items );

                Game.TreasureFound();
                Game.World.RemoveObject( this );
            }
        };
        m_interacting = true;
    }

    public override bool Interact() {
        WorldUI ui = GameObject.Find( "WorldUI" ).GetComponent<WorldUI>();
        ui.enabled = !m_interacting;

        return !m_interacting;
    }

    /// <summary>
    /// Makes the interaction start as soon as a party reaches the tile, without a choice.
    /// </summary>
    public override bool AutoInteraction( WorldParty party ) {
        return true;
    }

    public override void ReadXml( System.Xml.XmlReader reader ) {
        base.ReadXml( reader );

        m_contents = reader.Read<TownResources>();
        List<string> items = reader.Read<List<string>>();
        // Items are read back from the strings WriteXml produced, in the same order.
        m_items = items.ConvertAll<Item>( item => ItemGenerator.DeserializeItem( item ) );
    }

    public override void WriteXml( System.Xml.XmlWriter writer ) {
        base.WriteXml( writer );

        writer.Write( m_contents );
        List<string> items = m_items.ConvertAll<string>( item => ItemGenerator.SerializeItem( item ) );
        writer.Write( items );
    }
}
