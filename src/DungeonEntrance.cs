/*
 * Stay-or-leave dialog at the dungeon entrance: Leave ends the adventure through
 * MissionManager.ExitDungeon and destroys the object, while Stay clears Active, which
 * OnPlayerExited sets again.
 */
using UnityEngine;

public class DungeonEntrance : AdventureDialog
{
	protected void Start()
	{
		base.Start();
		enabled = false;

		Options = new string[]{"Stay","Leave"};
		Title = "Dungeon Entrance";
		Text = "Do you wish to leave?";
	}

	protected override void Choice(string choice)
	{
		if(choice == "Leave")
		{
			MissionManager mm = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
			mm.ExitDungeon(this);
			Object.Destroy (gameObject);
		}
		else
		{
			Active = false;
		}
	}

	public override void OnPlayerExited (UnityEngine.GameObject player)
	{
		Active = true;
	}
}
