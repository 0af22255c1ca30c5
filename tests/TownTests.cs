using System.Linq;
using UnityEngine;
using Xunit;

public class TownTests
{
	static Town EnterHomeTown(int gold = 5000)
	{
		TestGame.NewGame();
		Game.World.Resources.Gold = gold;
		TestGame.Type("click ok", "click Town");
		Assert.Equal(GameMode.Town, Game.CurrentMode);
		return Game.World.Towns.First();
	}

	/// <summary>
	/// Builds on the first empty lot, stepping left through the types from the first, the
	/// Alchemist: Weaponsmith, Mage Guild, Farm, Crystal Mill.
	/// </summary>
	static void Build(int stepsLeft)
	{
		TestGame.Type("tap EmptyLot");
		for (int i = 0; i < stepsLeft; i++) TestGame.Type("click left");
		TestGame.Type("click Build");
	}

	[Fact]
	public void BuildingOnALotChargesItsCostAndShowsOnTheMap()
	{
		Town town = EnterHomeTown();
		// The lot tapped again while its screen is open: the tap is ignored.
		TestGame.Type("tap EmptyLot");
		Build(1);
		Assert.Throws<System.ArgumentException>(() => TestGame.Type("click Build"));

		Building smith = town.Buildings[1];
		Assert.Equal("Weaponsmith", smith.Type.Name);
		Assert.Equal(5000 - 300, Game.World.Resources.Gold);
		var tiles = (AnimatedTextureAtlas)GameObject.Find("World Renderer").GetComponent<HexTileRenderer>().TileSet;
		Assert.Equal("smithy", tiles.Animations[town.Proxies[0].WorldIcon].Name);
		Assert.NotNull(GameObject.Find("Weaponsmith(Clone)"));
		TestGame.Type("click world");
		Assert.Equal(GameMode.World, Game.CurrentMode);
		Assert.Null(GameObject.Find("Weaponsmith(Clone)"));
	}

	[Fact]
	public void AnUpgradeChargesTheNextCostAndIsOfferedOnlyWhenItCanBePaid()
	{
		Town town = EnterHomeTown(900);
		Build(3);
		Building farm = town.Buildings[1];
		Assert.Equal("Farm", farm.Type.Name);
		Assert.Equal(700, Game.World.Resources.Gold);

		TestGame.Type("tap Farm", "click Upgrade");
		Assert.Equal(1, farm.Level);
		Assert.Equal(200, Game.World.Resources.Gold);
		Assert.DoesNotContain(Host.Drawn, d => d.Text == "Upgrade");
		Assert.Contains(Host.Drawn, d => d.Text.Contains("60 Gold"));

		// The hall's screen offers its upgrade too.
		Game.World.Resources.Gold += 1000;
		TestGame.Type("click ok", "tap Crystal Hall", "click Upgrade");
		Assert.Equal(1, town.Buildings[0].Level);
		Assert.Equal(200, Game.World.Resources.Gold);

		// Short of resources, nothing more can be built either.
		TestGame.Type("click ok", "tap EmptyLot");
		Assert.DoesNotContain(Host.Drawn, d => d.Kind == "Button" && d.Text == "Build");
	}

	[Fact]
	public void AStoreSellsAtItsPriceAndBuysBackAtAThird()
	{
		Town town = EnterHomeTown();
		Build(1);
		int gold = Game.World.Resources.Gold;

		TestGame.Type("tap Weaponsmith", "click Dagger", "click Buy");
		Item dagger = Game.Inventory.Single(i => i.Name == "Dagger");
		Assert.Equal(gold - dagger.Price, Game.World.Resources.Gold);

		TestGame.Type("click Life Potion", "click Sell");
		Assert.Equal(gold - dagger.Price + 100 / 3, Game.World.Resources.Gold);
		Assert.Equal(2, Game.Inventory.Count(i => i.Name == "Life Potion"));

		// A tab switch drops the other tab's choice, so Buy (top right) buys nothing.
		TestGame.Type("click ok");
		Build(1);
		int count = Game.Inventory.Count;
		TestGame.Type("tap Mage Guild", "click 120 25", "click Rings", "click 298 22");
		Assert.Equal(count, Game.Inventory.Count);
	}

	[Fact]
	public void TheHallRecruitsForLevelTimes500AndPartiesAreMadeAndUnmade()
	{
		Town town = EnterHomeTown();
		var hall = (BuildingTownHall)town.Buildings[0];
		Character recruit = hall.Recruits[0];

		TestGame.Type("tap Crystal Hall", "click 101 180");
		Assert.Same(recruit, town.Heroes[0]);
		Assert.Equal(5000 - recruit.Level * 500, Game.World.Resources.Gold);

		// Swap the recruit into the party's second slot, then disband the party into the town.
		WorldParty party = Game.World.Parties[0];
		Creature rogue = party.Party.Members[1];
		TestGame.Type("click 120 28", "click 72 28");
		Assert.Same(recruit, party.Party.Members[1]);
		Assert.Same(rogue, town.Heroes[0]);
		// A party slot chosen before Disband is forgotten: a town hero is then picked alone, and
		// let go by a second click.
		TestGame.Type("click 28 28", "click Disband");
		Assert.Empty(Game.World.Parties);
		Assert.Equal(5, town.Heroes.Count(h => h != null));
		int logged = Host.Log.Count;
		TestGame.Type("click 120 28");
		Assert.DoesNotContain(Host.Log.Skip(logged), l => l.Contains("Exception"));
		TestGame.Type("click 120 28");
		TestGame.Type("click Create Party");
		Assert.Single(Game.World.Parties);

		// Fill the new party from the town, move one back into an empty town slot, and close.
		TestGame.Type("click 120 28", "click 28 28", "click 164 28", "click 72 28", "click 72 28", "click 120 28", "click ok");
		Assert.Equal(new[] { rogue }, Game.World.Parties[0].Party.ActiveMembers);
		Assert.Equal(4, town.Heroes.Count(h => h != null));
		TestGame.Type("click world");
		Assert.Contains(Host.Drawn, d => d.Texture == "portrait_Human_Male_Rogue");
	}

	[Fact]
	public void ATurnPaysMaintenanceProductionAndTheHallsIncome()
	{
		Town town = EnterHomeTown();
		Build(1);
		// The built smith is unique, so the list skips it: two steps left is the farm.
		Build(2);
		Assert.Equal("Farm", town.Buildings[2].Type.Name);
		int gold = Game.World.Resources.Gold;

		Game.World.NextTurn();

		Assert.Equal(gold + 50 - 5 + 30, Game.World.Resources.Gold);
	}
}
