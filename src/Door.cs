/*
 * Door that toggles between open and closed when clicked by an adjacent player facing it; the
 * state sets the collider height and the material on every child mesh, and IsOpen is saved and
 * restored through XML.
 */
using UnityEngine;

public class Door : ClickableObject
{
	public Material ClosedMaterial;
	public Material OpenMaterial;
	public bool IsOpen = false;

	void Start()
	{
		// Applies whatever IsOpen holds when Start runs, so the collider and materials match it.
		if(IsOpen)
		{
			OpenDoor();
		}
		else
		{
			CloseDoor();
		}
	}

	void SetDoor(bool state)
	{
		IsOpen = state;
		if(IsOpen)
		{
			OpenDoor();
		}
		else
		{
			CloseDoor();
		}
	}

	void OpenDoor()
	{
		BoxCollider boxCollider = collider as BoxCollider;
		// The collider must be a BoxCollider; opening moves its centre to height 0.8 and closing
		// returns it to 0.
		boxCollider.center = new Vector3(boxCollider.center.x, 0.8f, boxCollider.center.z);
		foreach(var r in gameObject.GetComponentsInChildren<MeshRenderer>())
		{
			r.material = OpenMaterial;
		}
	}
	void CloseDoor()
	{
		BoxCollider boxCollider = collider as BoxCollider;
		boxCollider.center = new Vector3(boxCollider.center.x, 0, boxCollider.center.z);
		foreach(var r in gameObject.GetComponentsInChildren<MeshRenderer>())
		{
			r.material = ClosedMaterial;
		}
	}

	void OnMouseUpAsButton()
	{
		if(m_turnManager.Mode == TurnManager.TurnModes.Adventure && ! m_turnManager.Paused)
		{
			Transform player = GameObject.FindWithTag ("Player").GetComponent<Transform>();
			Vector3 playerPos = player.position;
			// The point half a unit ahead of the player must lie within 0.1 of the door's ground
			// position: a player at (2,0,3) facing +z checks (2,0,3.5).
			playerPos += player.forward * 0.5f;

			if(Vector3.Distance(playerPos, new Vector3(transform.position.x, 0, transform.position.z)) < 0.1f) //must be facing the right way
			{
				//open door
				Debug.Log("Door Opened " + transform.position);

				SetDoor(! IsOpen);
				m_turnManager.UserActed();
				MessageLog.AddMessage("Door " + (IsOpen ? "Opened" : "Closed"));
			}
			else
			{
				Debug.Log("Door too far to open " + transform.position);
			}
		}
	}

    public override void ReadXml(System.Xml.XmlReader reader)
    {
        base.ReadXml(reader);
        IsOpen = reader.Read<bool>();
    }

    public override void WriteXml(System.Xml.XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write(IsOpen);
    }
}
