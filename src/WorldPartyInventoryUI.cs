using System.Linq;
using UnityEngine;

/// <summary>
/// Support inventory editing in the world
/// </summary>
public class WorldPartyInventoryUI : MonoBehaviour
	{
	/// <summary>
	/// called when done
	/// </summary>
	public DoneCallback OnDone;

	/// <summary>
	/// callback
	/// </summary>
	/// <param name="result"></param>
	public delegate void DoneCallback(string result);

	/// <summary>
	/// Party we are using
	/// </summary>
	public WorldParty Party;

	/// <summary>
	/// our inventory UI
	/// </summary>
	PlayerInventoryHud m_inventory;

	/// <summary>
	/// Options choices
	/// </summary>
	public string[] Options { get; set; }

	/// <summary>
	/// Set up our profiles
	/// </summary>
	void Start()
		{
		m_inventory = GetComponent<PlayerInventoryHud>();
		// The first active member is cast to Character, so an active party with no members, or a
		// non-Character first member, fails here.
		m_inventory.SelectedCharacter = (Character)Game.Party.ActiveMembers.First();
		m_inventory.SelectedCharacter.Active = true;
		m_inventory.enabled = true;
		}

	/// <summary>
	/// look if something was clicked  
	/// </summary>
	void OnGUI()
		{
		GameUI.Setup();

		Party party = Game.Party;

		// draw all headers
		for (int i = 0; i < party.Members.Count; i++)
			{
			var member = party.Members[i] as Character;
			// Profiles sit two per row, so member i goes in column i % 2 and row i / 2.
			int col = i / 2;

			bool active = member != null;

			// draw the profile				
			if (GameUI.DrawBattleProfile(member, (i % 2) * (GameUI.ScreenWidth - GameUI.BattleProfileWidth), GameUI.BattleProfileHeight * col, active))
				{
				// deselect
				if (member.Active)
					{
					if (OnDone != null)
						OnDone("Ok");

					foreach (var ch in party.LivingMembers)
						ch.Active = false;

					// Destroying the object ends this UI; every member is deactivated first so no
					// selection remains.
					Destroy(gameObject);
					}
				else
					{
					// select this character
					foreach (var ch in party.LivingMembers)
						ch.Active = false;

					m_inventory.SelectedCharacter = member;
					member.Active = true;
					}
				}
			}

		if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonSpacing - GameUI.ButtonWidth - GameUI.BattleProfileWidth, 0.0f, GameUI.IconTypes.Ok))
			{
			if (OnDone != null)
				OnDone("Ok");

			foreach (var ch in party.LivingMembers)
				ch.Active = false;

			Destroy(gameObject);
			}
		}
	}
