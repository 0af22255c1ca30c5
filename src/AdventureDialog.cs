/*
 * Modal choice dialog: while Active, each GUI pass draws the title, text and options; a pick goes
 * to OnDone, then the object is destroyed.
 */
using UnityEngine;

public class AdventureDialog : InteractiveObject
{
	public delegate void DoneCallback(string selection);

	public string Title;
	public string Text;
	public string[] Options;

	public DoneCallback OnDone;

	protected void Start()
	{
		base.Start();
		// base.Start disables the component, and OnGUI only runs while it is enabled.
		enabled = true;
	}

	protected virtual void Choice(string choice)
	{
		if(OnDone != null)
		{
			OnDone(choice);
		}
		Active = false;
		Object.Destroy(gameObject);
	}

	private void OnGUI()
	{
		if(!Active) return;

		GameUI.Setup();
		string choice = GameUI.ShowDialog(Title, Text, Options);
		if(choice != null)
		{
			Choice(choice);
		}
	}
}
