using UnityEngine;

/// <summary>
/// Draws the world map: the visible tiles, the objects on them and the parties, from TileSet.
/// View is the world point at the middle of the screen; Magnification scales world units to screen
/// pixels. Tiles sit TileWidth apart in a row, rows RowHeight apart, odd rows half a tile right.
/// </summary>
public class HexTileRenderer : MonoBehaviour
{
    public TextureAtlas TileSet;
    public Vector2 View;
    public float Magnification = 1f;
    public float TileWidth = 16f;
    public float TileHeight = 16f;
    public float RowHeight = 8f;
    public int DrawDepth = 10;

    /// <summary>
    /// The top-left corner of the tile, in world units.
    /// </summary>
    public Vector2 TileToWorld(int x, int y)
    {
        return new Vector2(x * TileWidth + (y % 2) * TileWidth * 0.5f, y * RowHeight);
    }

    public Vector2 TileToWorld(Point p)
    {
        return TileToWorld(p.X, p.Y);
    }

    public Vector2 TileCenterToWorld(Point p)
    {
        return TileToWorld(p) + new Vector2(TileWidth * 0.5f, TileHeight * 0.5f);
    }

    private Vector2 WorldToScreen(Vector2 world)
    {
        return (world - View) * Magnification + new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
    }

    /// <summary>
    /// In screen pixels, top-left origin.
    /// </summary>
    public Vector2 TileCenterToScreen(Point p)
    {
        return WorldToScreen(TileCenterToWorld(p));
    }

    /// <summary>
    /// The tile under a point of the 320x240 GUI; the band of a row between its top and the next
    /// row's top belongs to it.
    /// </summary>
    public Point ScreenToTilePoint(Vector2 guiPos)
    {
        Vector2 screen = guiPos * GameUI.Scale;
        Vector2 world = (screen - new Vector2(Screen.width * 0.5f, Screen.height * 0.5f)) / Magnification + View;
        int y = Mathf.FloorToInt((world.y - (TileHeight - RowHeight) * 0.5f) / RowHeight);
        int x = Mathf.FloorToInt((world.x - (y % 2 != 0 ? TileWidth * 0.5f : 0)) / TileWidth);
        return new Point(x, y);
    }

    public void DrawTile(int x, int y, int atlasIndex)
    {
        Vector2 screen = WorldToScreen(TileToWorld(x, y));
        Rect r = new Rect(screen.x, screen.y, TileWidth * Magnification, TileHeight * Magnification);
        if (r.xMax < 0 || r.yMax < 0 || r.x > Screen.width || r.y > Screen.height)
        {
            return;
        }
        GUI.DrawTextureWithTexCoords(r, TileSet.Texture, TileSet.Entries[atlasIndex].UvRect);
    }

    private void DrawEntry(Point p, TextureAtlasEntry entry)
    {
        DrawTile(p.X, p.Y, System.Array.IndexOf(TileSet.Entries, entry));
    }

    /// <summary>
    /// Behind the interface, and only while the world map is shown: tiles not yet explored stay
    /// blank.
    /// </summary>
    void OnGUI()
    {
        if (Game.CurrentMode != GameMode.World || Game.World == null)
        {
            return;
        }
        GUI.depth = DrawDepth;
        World world = Game.World;
        foreach (Point p in world.Tiles.TileLocations)
        {
            if (world.IsTileVisible(p) && world.Tiles[p] != 255)
            {
                DrawTile(p.X, p.Y, world.Tiles[p]);
            }
        }
        foreach (WorldObject wo in world.Objects)
        {
            if (world.IsTileVisible(wo.Position))
            {
                wo.Draw(this);
            }
        }
        foreach (WorldParty party in world.Parties)
        {
            bool onWater = world.Terrain[party.Position] == (byte)TerrainType.Water;
            DrawEntry(party.Position, onWater ? party.BoatIcon : party.Icon);
        }
    }
}
