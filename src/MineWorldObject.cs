/*
 * Turns the dungeon behaviour into a mine whose level comes only from distance to the first town,
 * with no difficulty adjustment. Once cleared, each turn adds 100 gold or 1 crystal to the world
 * resources, depending on the mine's resource type.
 */
using UnityEngine;

public class MineWorldObject : DungeonWorldObject {

    public MineWorldObject() {
    }

    public MineWorldObject( WorldObjectType type, Point pos )
        : base( type, pos ) {
        // Replaces the base constructor's level, dropping the dungeon type's difficulty
        // adjustment.
        Level = CalculateLevelFromDistance( Position );
        Debug.Log( "Mine at " + pos + " : LV " + Level );
    }

    WorldMineType MineType {
        get {
            return (WorldMineType)Type;
        }
    }

    /// <summary>
    /// Does not call the base, so the dungeon's snapshot expiry and clear-time respawn never run
    /// for mines; a cleared mine stays cleared and keeps producing.
    /// </summary>
    public override void NextTurn() {
        if (Cleared) {
            WorldMineType type = (WorldMineType)Type;
            // Resource types other than Gold and Crystal produce nothing.
            switch (type.MineType) {
                case MineResource.Gold:
                    Game.World.Resources.Gold += 100;
                    break;
                case MineResource.Crystal:
                    Game.World.Resources.Crystal += 1;
                    break;
            }
        }
    }

    protected override void DungeonExited( WorldParty party, AdventureResult success ) {
        base.DungeonExited( party, success );
        if (success == AdventureResult.Completed) {
            Cleared = true;
            Icon = 1;
        }
    }

    public override string Description {
        get {
            if (Cleared)
                return MineType.MineDescription;

            return base.Description;
        }
    }
}
