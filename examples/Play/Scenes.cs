using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's two scenes, built as Unity would load them: the objects the scripts find by name,
/// with the field values they read.
/// </summary>
public static class Scenes
{
	static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>
	{
		// The menu's objects come with the main menu's scripts.
		{ "MainMenu", () => { } },
	};

	public static void Build(string name)
	{
		if (!s_scenes.TryGetValue(name, out Action build)) throw new ArgumentException("No scene " + name);
		build();
	}
}
