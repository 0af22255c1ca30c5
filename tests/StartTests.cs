/*
 * Drives the main menu with typed clicks and reads what Host has drawn, to check starting a new
 * game and cancelling out of its steps. Shows is the shared check for a drawn text.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	static bool Shows(string text) { return Host.Drawn.Any(d => d.Text == text); }

	[Fact]
	public void NewGameFromTheMenuGeneratesTheWorldWithTheHomeTownAndItsParty()
	{
		TestGame.Menu();
		// New Game, then an empty slot, then the world button, with one frame for the game scene
		// to start.
		TestGame.Type("click New Game", "click Empty Slot", "click world", "frames 1");

		Assert.Equal(GameMode.World, Game.CurrentMode);
		Town home = Game.World.Towns.First();
		Assert.True(home.Owned);
		Assert.True(Game.World.Towns.Count() > 1);
		Assert.Contains(Game.World.Objects, o => o is DungeonWorldObject);
		WorldParty party = Game.World.Parties.Single();
		Assert.Equal(home.Position, party.Position);
		Assert.Equal(new[] { "Fighter", "Rogue", "Priest", "Mage" }, party.Party.ActiveMembers.Select(c => c.Class.Name));
		Assert.True(Shows("A World To Explore"));
		// ok closes the opening dialog, which must then no longer be drawn.
		TestGame.Type("click ok", "frames 1");
		Assert.False(Shows("A World To Explore"));
	}

	[Fact]
	public void CancelOnTheSlotChoiceGoesBackToTheMainMenu()
	{
		TestGame.Menu();
		TestGame.Type("click New Game");
		Assert.True(Shows("Empty Slot"));
		TestGame.Type("click cancel");
		Assert.False(Shows("Empty Slot"));
		TestGame.Type("click New Game", "click Empty Slot");
		Assert.Contains(Host.Drawn, d => d.Text.StartsWith("World Size"));
		TestGame.Type("click cancel");
		// Cancelling the world settings must also clear the chosen slot, back to -1.
		Assert.Equal(-1, FlowController.Instance.SaveSlot);
		Assert.DoesNotContain(Host.Drawn, d => d.Text.StartsWith("World Size"));
	}
}
