/*
 * Drives the debug panel and the world generation rig through clicks, keys and a menu command. It
 * checks the gold, levels, skills and drawn map that result.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class DebugTests
{
	[Fact]
	public void TheDebugPanelAddsGoldAndLevelsUpEveryParty()
	{
		TestGame.NewGame();
		TestGame.Type("click ok", "key F12");
		// The whole map in view: the panel, drawn over it, takes its clicks first.
		System.Array.Fill(Game.World.TileState, (byte)WorldTileState.Visible);
		Assert.Contains(Host.Drawn, d => d.Text == "Day 1");
		int gold = Game.World.Resources.Gold;
		Creature mage = Game.World.Parties[0].Party.Members[3];

		TestGame.Type("click Gold", "click Lv Up");

		Assert.Equal(gold + 1000, Game.World.Resources.Gold);
		// One Lv Up click takes the mage from level 1 to 2 and teaches it Light.
		Assert.Equal(2, mage.Level);
		Assert.Contains(mage.Skills, s => s.Name == "Light");
		// A second F12 closes the panel, so its Gold button is no longer drawn.
		TestGame.Type("key F12");
		Assert.DoesNotContain(Host.Drawn, d => d.Text == "Gold");
	}

	[Fact]
	public void TheWorldRigGeneratesAWorldAndDrawsItsMap()
	{
		TestGame.NewGame(9);
		TestGame.Type("click ok", "menu WorldRandomizer Generate");
		var rig = GameObject.Find("WorldRandomizer").GetComponent<WorldRandomizer>();
		Assert.Equal(66, rig.WorldMap.width);
		// The map is drawn as a texture sized to match it: 66 wide and 63 high.
		Assert.Contains(Host.Drawn, d => d.Kind == "Texture" && d.Rect.width == 66 && d.Rect.height == 63);
	}
}
