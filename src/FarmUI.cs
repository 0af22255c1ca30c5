/*
 * Info dialog for an existing building: it shows the type name and the text from GetDescription on
 * every GUI pass. When OnGuiCallback returns true, it fires OnDone and destroys itself.
 */
using System;
using UnityEngine;

public class FarmUI : BuildingDialogUI 
{
	public Func<string> GetDescription;
	public Rect InfoRect;
	
	void OnGUI()
	{
		GameUI.Setup();

		GUI.Box(InfoRect, string.Empty);

		// Name
		GameUI.Label(new Rect(InfoRect.x+4, InfoRect.y+4, InfoRect.width-8, 20), Building.Type.Name);

		// Build description
		Rect textRect = new Rect(InfoRect.x + 2, InfoRect.y + 22, InfoRect.width - 4, InfoRect.height - 24);

		GUI.TextArea(textRect, GetDescription());

		// DO stuff
		if (OnGuiCallback != null)
		{
			if (OnGuiCallback())
			{
				// Fire done
				if (OnDone != null)
				{
					OnDone();
				}

				// Kill self
				GameObject.Destroy(this.gameObject);			
			}
		}
	}
}
