/*
 * World object that stands for one building lot of a town. Its constructor numbers it from 1 in
 * creation order and appends it to town.Proxies. Town.ConstructBuilding then reaches lot n's proxy
 * as Proxies[n - 1] and sets its WorldIcon, which Draw renders as the first frame of that tileset
 * animation.
 */
using System.Xml;

// proxy for town, use this to assign town 'slots'

public class TownProxy : WorldObject
{
	public readonly Town Town;
	public int TownSlot;
    
	public TownProxy(){}
	
	public TownProxy (WorldObjectType type, Point pos, Town town) : base (type, pos)
	{
		Town = town;
		// Numbering starts at 1 because lot 0 holds the town hall, which has no proxy.
		TownSlot = town.Proxies.Count+1;
		town.Proxies.Add(this);
	}
	
	public int WorldIcon
	{
		get { return Icon; }
		set { Icon = value; }
	}
	
	public override void Draw (HexTileRenderer renderer)
	{
		var tileset = (AnimatedTextureAtlas)renderer.TileSet;
		
		// Find the entry in the animation
		// Get animation data
		var anim = tileset.Animations[Icon];
		
		int frameIndex = 0;

		renderer.DrawTile (Position.X, Position.Y, anim.Frames[frameIndex]);
		
		return;
	}
	public override void ReadXml (XmlReader reader)
    {
		base.ReadXml (reader);
		// Only TownSlot is added to the base XML; the Town reference is not written.
		TownSlot = XmlReaderEx.Read<int> (reader);
	}

	public override void WriteXml (XmlWriter writer)
    {
		base.WriteXml (writer);
		XmlWriterEx.Write<int> (writer, TownSlot);
	}
}
