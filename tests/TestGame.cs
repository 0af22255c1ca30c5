using System;
using System.IO;
using UnityEngine;
using Xunit;

// The stand-in's scene is one for the whole process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as Play does: the menu scene, then the game scene with the chosen world.
/// </summary>
static class TestGame
{
	public static string SaveFolder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-tests");
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
		Environment.SetEnvironmentVariable("GAME_SAVE_PATH", dir);
		return dir;
	}

	public static void Menu()
	{
		SaveFolder();
		Play.Start();
		Host.Frame();
	}

	public static void NewGame(int seed = 7, GameWorldSize size = GameWorldSize.Small)
	{
		Menu();
		FlowController.Instance.LoadGame = false;
		FlowController.Instance.SaveSlot = 0;
		FlowController.Instance.WorldSettings = new GameWorldSettings { Id = seed, WorldSize = size };
		Host.LoadLevel("Game");
		Host.Frame();
	}

	/// <summary>Typed commands, as Play takes them, each with its frames.</summary>
	public static void Type(params string[] commands)
	{
		foreach (string c in commands)
		{
			int frames = Play.Command(c);
			for (int i = 0; i < frames; i++) Host.Frame();
		}
	}

	/// <summary>Where a world tile shows on the screen, as "X Y".</summary>
	public static string Tile(Point p)
	{
		Vector2 s = GameObject.Find("World Renderer").GetComponent<HexTileRenderer>().TileCenterToScreen(p);
		return s.x + " " + s.y;
	}

	public static T Load<T>(string path) where T : UnityEngine.Object
	{
		return (T)Host.Load(path);
	}
}
