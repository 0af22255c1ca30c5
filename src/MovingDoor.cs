/*
 * A door that the player opens or closes by clicking, or that a matching switch flips from a
 * distance. SetDoor keeps the IsOpen flag, the animator's IsOpen parameter and the collider height
 * in step. Clicks are accepted only in Adventure mode while the game is not paused, and an attempt
 * uses up the player's turn. SwitchToggled is reached by a message broadcast from a switch.
 * ReadXml and WriteXml keep the same field order after the base type's data.
 */
using UnityEngine;
using System.Xml;

public class MovingDoor : ClickableObject
{
	public bool IsOpen;
	public bool Locked;
	public AudioClip SoundOpen;
	public AudioClip SoundLocked;
	
	public bool RemoteSwitch = true;
	public int TriggerId = -1;
	
	private Animator m_animator;
	private int m_keyId;
	
	private void Start()
	{
		// The parameter name is hashed once so that SetDoor can set it by integer id; Start has to
		// run before SetDoor or SwitchToggled touch the animator.
		m_keyId = Animator.StringToHash("IsOpen");
		m_animator = GetComponentInChildren<Animator>();
		m_animator.SetBool(m_keyId, IsOpen);
		SetDoor(IsOpen);
	}

	private void SetDoor(bool state)
	{
		IsOpen = state;
		m_animator.SetBool(m_keyId, IsOpen);
		if (IsOpen)
		{
			OpenDoor();
		}
		else
		{
			CloseDoor();
		}
	}
	
	private void OpenDoor()
	{
		BoxCollider col = collider as BoxCollider;
		// Raising the box collider's center to 0.8 moves it up out of the doorway; CloseDoor sets
		// it back to 0.
		col.center = new Vector3(col.center.x, 0.8f, col.center.z);
	}
	
	private void CloseDoor()
	{
		BoxCollider col = collider as BoxCollider;
		col.center = new Vector3(col.center.x, 0.0f, col.center.z);
	}
	
	private void SwitchToggled(object sender)
	{
		Switch sw = sender as Switch;
		// Only switches whose TriggerId equals this door's respond. The lock flag flips on each
		// matching toggle, and the door itself moves only when RemoteSwitch is set.
		if (sw && sw.TriggerId == TriggerId)
		{
			Locked = !Locked;
            if (RemoteSwitch)
			{
				SetDoor(!IsOpen);
			}
		}
	}

	void OnMouseUpAsButton()
	{
		if (m_turnManager.Mode == TurnManager.TurnModes.Adventure && !m_turnManager.Paused)
		{
			// A door worked by a remote switch cannot be opened by hand; the click only plays the
			// locked sound and does not use up a turn.
			if (RemoteSwitch)
			{
				MessageLog.AddMessage("The door does not budge. Find the switch.");
				audio.PlayOneShot(SoundLocked);
				return;
			}
			
			Transform player = GameObject.FindWithTag("Player").GetComponent<Transform>();
			// The test point is half a unit in front of the player, so the click counts only when
			// the player faces the door from the next cell. A player at (3, 0, 3) facing +z gives
			// the point (3, 0, 3.5), which is 0 away from a door at x=3, z=3.5.
			Vector3 playerPos = player.position + player.forward * 0.5f;
			if (Vector3.Distance(playerPos, new Vector3(transform.position.x, 0.0f, transform.position.z)) < 0.1f)
			{
				if (Locked)
				{
					MessageLog.AddMessage("Door will not budge. You need a key.");
					audio.PlayOneShot(SoundLocked);
				}
				else
				{
					Debug.Log("Door Opened " + transform.position);
					SetDoor(!IsOpen);
					audio.PlayOneShot(SoundOpen);
					MessageLog.AddMessage("Door " + (IsOpen ? "Opened" : "Closed"));
				}
				// A locked attempt uses up the turn just as opening or closing does.
				m_turnManager.UserActed();
			}
			else
			{
				Debug.Log("Door too far to open " + transform.position);
			}
		}
	}

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        // The read order must match WriteXml: IsOpen, Locked, RemoteSwitch, TriggerId.
        IsOpen = reader.Read<bool>();
        Locked = reader.Read<bool>();
        RemoteSwitch = reader.Read<bool>();
        TriggerId = reader.Read<int>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write(IsOpen);
        writer.Write(Locked);
        writer.Write(RemoteSwitch);
        writer.Write(TriggerId);
    }
}
