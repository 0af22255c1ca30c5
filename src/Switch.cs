/*
 * A wall switch that the player flips by clicking from within a set distance range. It animates
 * its state and broadcasts the change to the dungeon's dynamic objects so that matching doors
 * respond. Its state, facing direction, trigger id and local rotation are saved and restored in
 * the same order.
 */
using UnityEngine;
using System.Xml;

public class Switch : ClickableObject
{
	public bool State;
	public int TriggerId = 0;
	public DungeonGenerator.Direction Dir;
	
	public float InteractDistanceMin;
	public float InteractDistanceMax;
			
	public AudioClip SoundSwitch;
	
	private Animator m_animator;
	private int m_keyId;
	
	private void Start()
	{
		// The animator parameter uses the same name, IsOpen, as the door's.
		m_keyId = Animator.StringToHash("IsOpen");
		m_animator = GetComponentInChildren<Animator>();
		SetState(State);
	}
	
	private void ToggleSwitch()
	{
		SetState(!State);
		audio.PlayOneShot(SoundSwitch);

        var triggerList = FindDungeon().DynamicObjects;
        // BroadcastMessage calls SwitchToggled on every component of the DynamicObjects object and
        // its descendants. DontRequireReceiver lets objects without that method ignore the call,
        // and each receiver compares TriggerId itself.
        triggerList.BroadcastMessage("SwitchToggled", this, SendMessageOptions.DontRequireReceiver);
    }

	private void SetState(bool state)
	{
		State = state;
		m_animator.SetBool(m_keyId, state);
	}
	
	private void OnMouseUpAsButton()
	{
		if (m_turnManager.Mode == TurnManager.TurnModes.Adventure && !m_turnManager.Paused)
		{
			Transform player = GameObject.FindWithTag("Player").GetComponent<Transform>();
			Vector3 playerPos = player.position;
			float distance = Vector3.Distance(playerPos, new Vector3(transform.position.x, 0.0f, transform.position.z));
			Debug.Log("Distance " + distance);
			// The distance window excludes the minimum and includes the maximum; both values are
			// set per switch.
			if (distance <= InteractDistanceMax && distance > InteractDistanceMin)
			{
				ToggleSwitch();
				m_turnManager.UserActed();
			}
			else
			{
				Debug.Log(ToString() + " too far to open " + transform.position);
			}
		}
	}

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        State = reader.Read<bool>();
        Dir = reader.Read<DungeonGenerator.Direction>();
        TriggerId = reader.Read<int>();
        transform.localRotation = reader.Read<Quaternion>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write(State);
        writer.Write(Dir);
        writer.Write(TriggerId);
        writer.Write(transform.localRotation);
    }
}
