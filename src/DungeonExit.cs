/*
 * Dialog at the dungeon exit asking whether to leave: Leave asks MissionManager to end the
 * adventure and removes the object, while Stay clears Active until OnPlayerExited sets it again.
 */
using UnityEngine;

public class DungeonExit : AdventureDialog
{
	protected void Start()
	{
		base.Start();
		enabled = false;

		Options = new string[]{"Stay","Leave"};
		Title = "Dungeon Exit";
		Text = "You have found the exit.\n\nDo you wish to leave?";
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
