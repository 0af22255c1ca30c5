/*
 * Dialog for choosing what to build on a lot. It cycles through BuildingType.GetTypes(), skipping
 * types that are not constructable or are unique and already standing in Town. It shows the
 * current type's name, description and construction cost. Build passes the type to OnConstruct,
 * then fires OnDone and destroys the dialog; OK closes the same way without building.
 */
using System;
using UnityEngine;

public class ConstructionUI : BuildingDialogUI 
{
	public Action<BuildingType> OnConstruct;
	public int Lot;
	public Town Town;
	
	public Rect InfoRect;
	public Vector2 ResourcePosition;
	
	// Current selected building
	private int m_buildingType;
	
	void Start()
	{
		m_buildingType = 0;
		// Starts at index 0 and steps forward to the first eligible type. At least one type must
		// be eligible, or this loop never exits.
		while (!CurrentType.Constructable || Town.UniqueAndExists(CurrentType))
		{
			m_buildingType = (m_buildingType + 1) % BuildingType.GetTypes().Length;
		}
	}
	
	BuildingType CurrentType
	{
		get { return BuildingType.GetTypes()[m_buildingType]; }
	}
	
	void OnGUI()
	{
		GameUI.Setup();

		GUI.Box(InfoRect, string.Empty);

		// Name
		GameUI.Label(new Rect(InfoRect.x+4, InfoRect.y+4, InfoRect.width-8, 20), CurrentType.Name);

		// Build description
		Rect textRect = new Rect(InfoRect.x + 2, InfoRect.y + 22, InfoRect.width - 4, InfoRect.height - 24);

		GUI.TextArea(textRect, CurrentType.Description);

		// Show resources, nobody likes spending resources
		GameUI.ShowWorldResources();
		// Costs[0] is the price of a new building, the same entry Town.CanConstruct checks against
		// world resources.
		GameUI.ShowWorldResources(CurrentType.Costs[0], ResourcePosition.x, ResourcePosition.y);
		
		// Cycle between buildings
		if (GameUI.Button(InfoRect.x, InfoRect.yMax + GameUI.ButtonSpacing, GameUI.IconTypes.Left))
		{
			// This search blows, but fuck it
			do
			{
				// Adding Length before the modulo keeps the index non-negative: with 5 types,
				// stepping back from 0 gives (0 - 1 + 5) % 5 = 4.
				m_buildingType = (m_buildingType - 1 + BuildingType.GetTypes().Length) % BuildingType.GetTypes().Length;
			} while (!CurrentType.Constructable || Town.UniqueAndExists(CurrentType));
		}
		else if (GameUI.Button(InfoRect.xMax - GameUI.ButtonWidth, InfoRect.yMax + GameUI.ButtonSpacing, GameUI.IconTypes.Right))
		{
			do {
				m_buildingType = (m_buildingType + 1) % BuildingType.GetTypes().Length;
			} while (!CurrentType.Constructable || Town.UniqueAndExists(CurrentType));
		}
		else if (GameUI.Button(InfoRect.x + (InfoRect.width - GameUI.ButtonWidth) / 2, InfoRect.yMax + GameUI.ButtonSpacing, "Build", Town.CanConstruct(CurrentType)))
		{
			// Construct new building
			OnConstruct(CurrentType);	
			
			// Fire done
			if (OnDone != null)
			{
				OnDone();
			}

			// Kill self
			GameObject.Destroy(this.gameObject);			
		}
		
		// Draw OK button
		if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ScreenHeight-GameUI.ButtonHeight - GameUI.ButtonSpacing, GameUI.IconTypes.Ok))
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
