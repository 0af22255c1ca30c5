/*
 * Clickable exit door: a click from an adjacent player facing it sets Active and forces the
 * interaction through the TurnManager, after which OnGUI shows a Stay/Leave dialog each GUI pass;
 * Leave asks MissionManager to end the adventure and either choice clears Active.
 */
using UnityEngine;

public class ExitDoor : InteractiveObject 
{
	protected void Start()
	{
		base.Start();
		// Starts inactive but enabled, so OnGUI runs every pass yet returns at once until a click.
		Active = false;
		enabled = true;
	}

	protected virtual void Choice(string choice)
	{
		if(choice == "Leave")
		{
			MissionManager mm = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
			mm.ExitDungeon(this);
		}
		Active = false;
	}

	void OnMouseUpAsButton()
	{
		if(! Active && m_turnManager.Mode == TurnManager.TurnModes.Adventure && ! m_turnManager.Paused)
		{
			Transform player = GameObject.FindWithTag ("Player").GetComponent<Transform>();
			Vector3 playerPos = player.position;
			playerPos += player.forward * 0.5f;
			
			if(Vector3.Distance(playerPos, new Vector3(transform.position.x, 0, transform.position.z)) < 0.1f) //must be facing the right way
			{
				Active = true;
				m_turnManager.ForceInteraction(this);
			}
			else
			{
				Debug.Log("Door too far to open " + transform.position);
			}
		}
	}

	void OnGUI()
	{
		if(! Active) return;

		GameUI.Setup();
		string[] options = new string[]{"Stay","Leave"};
		string title = "Dungeon Entrance";
		string text = "Do you wish to leave?";
		
		string choice = GameUI.ShowDialog (title, text, options);
		if(choice != null)
		{
			Choice(choice);
			Active = false;
		}
	}
}
