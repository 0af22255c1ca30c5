/*
 * Full-screen guild dialog that manages one town's party, hero pool and paid recruits. Clicking a
 * profile enters ModifyParty and records either a party index or a hero index. A second pick in
 * the same grid swaps within that grid. If one of each is recorded, the end of OnGUI swaps the
 * party member with the town hero. After each swap, after Disband and at Start, both indices
 * return to -1 and the mode returns to Default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GuildUI 
	: BuildingDialogUI 
{
	public WorldParty Party;
	public Town Town;
	public List<Character> Recruits;

	// Party grid coordinates
	public float PartyX;
	public float PartyY;

	private enum UIMode
	{
		Default,
		ModifyParty
	}
	private UIMode m_mode;

	/// <summary>
	/// -1 means nothing is picked. The two indices are set independently, which is how a cross swap
	/// between party and town is detected.
	/// </summary>
	private int m_selectedPartyIndex;
	private int m_selectedHeroIndex;

	// Hero grid
	public int NumHeroRows = 3;
	public int NumHeroColumns = 4;
	/// <summary>
	/// The first visible hero row. The cell at (row, col) shows hero (m_firstHeroRow + row) *
	/// NumHeroColumns + col.
	/// </summary>
	private int m_firstHeroRow;

	public Rect RecruitRect;
	
	public float HeroX;
	public float HeroY;
	
	void Start()
	{
		m_mode = UIMode.Default;
		m_selectedPartyIndex = m_selectedHeroIndex = -1;
		m_firstHeroRow = 0;
	}
	
	public bool HasParty { get { return !(null == Party); } }

	public bool IsPartyEditable { get { return HasParty; } }

	void DrawPartyGrid()
	{
		// Create a 2x3 grid of buttons
		for (int i = 0; i < Party.Party.NumMembers; ++i)
		{
			// Slots past the member list are drawn as empty (null) profiles, so all NumMembers
			// places appear.
			Character c = i < Party.Party.Members.Count ? Party.Party.Members[i] as Character : null;

			// Two columns are filled row by row: i = 3 gives i/2 = 1, the second row, and i%2 = 1,
			// the right column.
			float y = PartyY + (i/2)*(GameUI.ProfileHeight + GameUI.ProfilePadding);
			float x = PartyX + (i%2)*(GameUI.ProfileWidth + GameUI.ProfilePadding);

			if (m_mode == UIMode.Default)
			{								
				if (GameUI.DrawProfile(c, x, y, IsPartyEditable ? GameUI.ProfileButtonMode.Both : GameUI.ProfileButtonMode.Normal))
				{
					// Modify party
					m_mode = UIMode.ModifyParty;
					m_selectedPartyIndex = i;
				}
			}
			else
			{
				if (m_mode == UIMode.ModifyParty)
				{			
					if (GameUI.DrawProfile(c, x, y, IsPartyEditable ? GameUI.ProfileButtonMode.Both : GameUI.ProfileButtonMode.Normal))
					{
						// With a party slot already picked, the two members trade places in the
						// party and editing ends.
						if (m_selectedPartyIndex != -1)
						{
							// Selected position in party table
							Creature temp = Party.Party.Members[m_selectedPartyIndex];
							Party.Party.Members[m_selectedPartyIndex] = Party.Party.Members[i];
							Party.Party.Members[i] = temp;

							m_selectedPartyIndex = m_selectedHeroIndex = -1;
							m_mode = UIMode.Default;
						}
						else
						{
							// Select this hero, will be swapped
							m_selectedPartyIndex = i;
						}
					}
				}
			}

			x += GameUI.ProfileWidth+GameUI.ProfilePadding;
		}	
	}

	void DrawHeroGrid()
	{
		// The hero index advances for every cell, including cells past the end of Town.Heroes,
		// which stay blank.
		int hero = m_firstHeroRow * NumHeroColumns;
		
		for (int row = 0; row < NumHeroRows; ++row)
		{
			float y = HeroY + row * (GameUI.ProfileHeight + GameUI.ProfilePadding);
			for (int col = 0; col < NumHeroColumns; ++col)
			{
				float x = HeroX + col * (GameUI.ProfileWidth + GameUI.ProfilePadding);

				if (hero < Town.Heroes.Length)
				{
					Character c = Town.Heroes[hero];
					if (m_mode == UIMode.Default)
					{
						if (GameUI.DrawProfile(c, x, y))
						{
							// Modify party
							m_mode = UIMode.ModifyParty;
							m_selectedHeroIndex = hero;
						}
					}
					else
					{					
						if (m_mode == UIMode.ModifyParty)
						{					
							if (GameUI.DrawProfile(c, x, y, GameUI.ProfileButtonMode.Both))
							{		
								// With a hero already picked, the two town slots are swapped. With
								// only a party slot picked, this hero is recorded, and OnGUI
								// performs the cross swap.
								if (m_selectedHeroIndex != -1)
								{
									// Selected position in hero table
									Character temp = Town.Heroes[m_selectedHeroIndex];
									Town.Heroes[m_selectedHeroIndex] = Town.Heroes[hero];
									Town.Heroes[hero] = temp;		
									
									m_selectedPartyIndex = m_selectedHeroIndex = -1;
									m_mode = UIMode.Default;
								}
								else
								{
									// Select this hero, will be swapped
									m_selectedHeroIndex = hero;
								}
							}
						}
					}
				}
				++hero;
			}
		}
	}
	
	int Factorial(int v)
	{
		int ret = 1;
		for (int i = 0; i < v; ++i)
		{
			ret *= v-i;
		}
		return ret;
	}
	
	void DrawRecruits()
	{
		// Calculate offsets
		float xOff = Recruits.Count * (GameUI.ProfileWidth + GameUI.ProfilePadding) - GameUI.ProfilePadding;
		// Vertically centers the profile plus a 24-pixel band for the cost label.
		float yOff = RecruitRect.y + (RecruitRect.height - GameUI.ProfileHeight - 24.0f) * 0.5f;
		
		// xOff is the row's width, with padding only between profiles. For example, 3 recruits of
		// width 100 and padding 10 give 320, so in a 500-wide rect the row starts 90 in.
		float xPos = RecruitRect.x + (RecruitRect.width - xOff) * 0.5f;
		
		GUI.Box(RecruitRect, string.Empty);
		
		for (int i = 0; i < Recruits.Count; ++i)
		{
            // A level 3 recruit costs 1500 gold.
            int recruitCost = Recruits[i].Level * 500;
            bool hasMoney = Game.World.Resources.Gold >= recruitCost;

            GUI.contentColor = hasMoney ? Color.white : Color.red;
			if (hasMoney)
			{
				// Check for empty slot
				int numEmptySlots = 0;
				foreach (var h in Town.Heroes)
				{
					if (h == null)
					{
						numEmptySlots++;
					}
				}
				
				// A full hero pool blocks the purchase even when the gold suffices, and the cost
				// label below turns red.
				if (numEmptySlots == 0)
				{
					hasMoney = false;
				}
			}
			
			// The && hasMoney check means a click never buys an unaffordable recruit or one with
			// no free slot.
			if (GameUI.DrawProfile(Recruits[i], xPos, yOff, GameUI.ProfileButtonMode.Normal, hasMoney) && hasMoney)
			{
				// Remove and insert into hero pool
				
				Game.World.Resources.Gold -= recruitCost;

				// Pull first empty slot
				int slot = Array.IndexOf(Town.Heroes, null);
				if (slot != -1)
				{
					Town.Heroes[slot] = Recruits[i];
				}
				
				Recruits.RemoveAt(i);
				
				// Fire fragment event
				Game.HeroRecruited();
				// RemoveAt has shrunk the list, so the loop stops and the remaining recruits are
				// drawn next frame.
				break;
			}

            GUI.contentColor = hasMoney ? Color.white : Color.red;
			GameUI.Label(xPos + GameUI.ProfileWidth / 2.0f, yOff + GameUI.ProfileHeight + GameUI.ProfilePadding, recruitCost.ToString() + " G", TextAlignment.Center);
			GUI.contentColor = Color.white;
			
			xPos += GameUI.ProfileWidth + GameUI.ProfilePadding;
		}
	}
	
	void OnGUI()
	{
		GameUI.Setup();
		
		GUI.Box(new Rect(0, 0, GameUI.ScreenWidth, GameUI.ScreenHeight), string.Empty);
		
		// Party area
		Rect partyRect = new Rect(PartyX, PartyY, 2 * GameUI.ProfileWidth + 1 * GameUI.ProfilePadding, 3 * GameUI.ProfileHeight + 2 * GameUI.ProfilePadding);

		if (HasParty)
		{			
			DrawPartyGrid();
			
			// Draw disband button
			if (GUI.Button(new Rect(partyRect.x, partyRect.yMax + GameUI.ProfilePadding, partyRect.width, GameUI.ButtonHeight), "Disband"))
			{
				// Kill the party, and any choice made in it
				Game.World.DisassembleParty(Party, Town);
				Party = null;
				m_selectedPartyIndex = m_selectedHeroIndex = -1;
				m_mode = UIMode.Default;
			}			
		}
		else
		{
			// The world is capped at six parties, and each new party has six member slots.
			if (Game.World.Parties.Count < 6)
			{			
				if (GUI.Button(partyRect, "Create Party"))
				{
					// Establish new party
					Party = Game.World.AssembleParty(new Party(6), Town.Position);
				}
			}
		}

		// Both grids are drawn before the check below, so a cross selection finished this frame is
		// swapped in the same frame.
		DrawHeroGrid();
	
		// Recruit pool
		DrawRecruits();
		
		if (m_mode == UIMode.Default)
		{
		}
		else if (m_mode == UIMode.ModifyParty)
		{
			if ((m_selectedHeroIndex != -1) && (m_selectedPartyIndex != -1))
			{
				// The party member takes the hero slot the town character left, and AddToParty
				// puts the newcomer at the same party index.
				Character partyCharacter = Party.Party.Members[m_selectedPartyIndex] as Character;
				Character townCharacter = Town.Heroes[m_selectedHeroIndex];
				
				// Swap characters
				Party.Party.RemoveFromParty(partyCharacter);
				Party.Party.AddToParty(townCharacter, m_selectedPartyIndex);
				Town.Heroes[m_selectedHeroIndex] = partyCharacter;
				
				m_selectedPartyIndex = m_selectedHeroIndex = -1;
				m_mode = UIMode.Default;
			}			
		}
		
		// Draw OK button; the building's own controls (the hall's Upgrade) close it the same way
		// when they return true.
		if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ScreenHeight - GameUI.ButtonHeight - GameUI.ButtonSpacing, GameUI.IconTypes.Ok)
			|| (OnGuiCallback != null && OnGuiCallback()))
		{
			// Establish the party
			if (Party != null && Party.Party.IsEmpty)
			{
				// Cool party you got there, man!
				Game.World.DisassembleParty(Party, Town);
				Party = null;
			}
			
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
