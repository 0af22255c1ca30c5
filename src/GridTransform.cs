/*
 * Grid cell and facing of a dungeon object, taken from its world transform in Awake and saved
 * through XML. Static helpers convert between the four facings, yaw rotations and one-cell steps,
 * where a Point's Y is the world z axis.
 */
using UnityEngine;
using System.Xml;

public class GridTransform : SerializableDungeonComponent
{
	public Point Position;
	public GridDirection Direction;

	public Quaternion Rotation 
	{
		get {return DirectionToQuaternion(Direction);}
		set {Direction = QuaternionToDirection(value);}
	}

	public static Quaternion DirectionToQuaternion(GridDirection dir)
	{
		switch(dir)
		{
			default:
			// Unknown values fall through to North, a yaw of zero.
			case GridDirection.North: return Quaternion.Euler(new Vector3(0, 0, 0));
			case GridDirection.East: return Quaternion.Euler(new Vector3(0, 90, 0));
			case GridDirection.South: return Quaternion.Euler(new Vector3(0, 180, 0));
			case GridDirection.West: return Quaternion.Euler(new Vector3(0, 270, 0));
		}
	}

	public static GridDirection QuaternionToDirection(Quaternion q)
	{
		Vector3 v = q * Vector3.forward;
        float dirValue = Vector3.Dot(v, Vector3.forward);
        // Snaps any rotation to a facing: yaw 45° gives a forward dot of 0.707 > 0.5, so North;
        // yaw 60° gives exactly 0.5, so the x test picks East.
        if(dirValue > .5f) 					return GridDirection.North;
        if(dirValue < -.5f) 				return GridDirection.South;
        float dirValueRight = Vector3.Dot(v, Vector3.right);
        if(dirValueRight > 0)				return GridDirection.East;
        else								return GridDirection.West;				
	}
	
	public static Point DirectionToPoint(GridDirection dir)
	{
		switch(dir)
		{
			default:
			// Unknown values fall through to East.
			case GridDirection.East: 	return new Point(1,0);
			case GridDirection.West: 	return new Point(-1,0);
			case GridDirection.South: 	return new Point(0,-1);
			case GridDirection.North: 	return new Point(0,1);
		}
	}

	void Awake()
	{
		// The casts truncate toward zero, so x 2.9 gives 2 and x -0.5 gives 0.
		Position.X = (int)transform.position.x;
		Position.Y = (int)transform.position.z;
		Direction = (QuaternionToDirection(transform.rotation));
	}

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        Position = reader.Read<Point>();
        Direction = reader.Read<GridDirection>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write(Position);
        writer.Write(Direction);
    }
}
