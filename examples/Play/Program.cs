using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Plays the engine's part for the game's scripts: builds the scenes, runs the frame loop and
/// turns typed commands, one a line, into input. After each command it prints what the GUI drew
/// and the new log lines.
/// </summary>
public static class Play
{
	public static void Main()
	{
		Start();
		Run(Console.In, Console.Out);
	}

	/// <summary>Registers the scenes and loads the first one.</summary>
	public static void Start()
	{
		Host.SceneBuilder = Scenes.Build;
		Host.LoadLevel("MainMenu");
	}

	public static void Run(TextReader input, TextWriter output)
	{
		output.WriteLine("Commands: click TEXT | click X Y | rclick X Y | key NAME | tap OBJECT | menu OBJECT ITEM | frames N | quit");
		Step(1, output, Host.Log.Count);
		string line;
		while ((line = input.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0) continue;
			if (line == "quit") break;
			try
			{
				// What the command itself logs is shown too.
				int logged = Host.Log.Count;
				Step(Command(line), output, logged);
			}
			catch (Exception e)
			{
				output.WriteLine("! " + e.Message);
			}
		}
	}

	/// <summary>
	/// Frames run after an input: the one that takes it, and one more so that what it opened or
	/// closed shows.
	/// </summary>
	const int Settle = 2;

	/// <summary>Feeds one command's input and returns the number of frames to run.</summary>
	public static int Command(string line)
	{
		string[] w = line.Split(' ', 2);
		string arg = w.Length > 1 ? w[1].Trim() : string.Empty;
		float[] xy = arg.Split(' ').Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : float.NaN).ToArray();
		switch (w[0])
		{
		case "click":
		case "rclick":
			int button = w[0] == "click" ? 0 : 1;
			if (xy.Length == 2 && !float.IsNaN(xy[0]) && !float.IsNaN(xy[1]))
			{
				Host.Click(xy[0], xy[1], button);
				return Settle;
			}
			GUI.Drawn c = Screen().LastOrDefault(d => d.Kind == "Button" && string.Equals(d.Text, arg, StringComparison.OrdinalIgnoreCase))
				?? Screen().LastOrDefault(d => string.Equals(d.Text, arg, StringComparison.OrdinalIgnoreCase))
				?? Screen().LastOrDefault(d => d.Texture != null && string.Equals(EntryName(d), arg, StringComparison.OrdinalIgnoreCase))
				?? throw new ArgumentException("nothing on screen reads \"" + arg + "\"");
			// A label may be taller than its text: it is clicked on its first line.
			Host.Click(c.Rect.center.x, c.Kind == "Label" ? c.Rect.y + Math.Min(c.Rect.height, GUIStyle.LineHeight) / 2 : c.Rect.center.y, button);
			return Settle;
		case "key":
			Host.Key((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
			return Settle;
		case "tap":
			// Of the objects of that name, the one nearest the player, as the one in view.
			GameObject player = GameObject.FindWithTag("Player");
			GameObject go = UnityEngine.Object.FindSceneObjectsOfType(typeof(GameObject)).Cast<GameObject>()
				.Where(g => g.name == arg || g.name == arg + "(Clone)")
				.OrderBy(g => player == null ? 0 : Vector3.Distance(g.transform.position, player.transform.position))
				.FirstOrDefault() ?? throw new ArgumentException("no object " + arg);
			if (!Host.Send(go, "OnMouseUpAsButton")) throw new ArgumentException(arg + " takes no taps");
			return Settle;
		case "menu":
			// A script's ContextMenu item (or method) on a scene object, as the editor runs it.
			string[] target = arg.Split(' ', 2);
			GameObject rig = GameObject.Find(target[0]) ?? throw new ArgumentException("no object " + target[0]);
			MethodInfo item = rig.GetComponents<MonoBehaviour>().SelectMany(b => b.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				.FirstOrDefault(m => m.Name == target[1] || m.GetCustomAttribute<ContextMenu>()?.menuItem == target[1]) ?? throw new ArgumentException(target[0] + " has no " + target[1]);
			item.Invoke(rig.GetComponent(item.DeclaringType), null);
			return Settle;
		case "frames":
			return int.Parse(arg);
		default:
			throw new ArgumentException("unknown command " + w[0]);
		}
	}

	static void Step(int frames, TextWriter output, int logged)
	{
		for (int i = 0; i < frames; i++) Host.Frame();
		output.WriteLine("--- screen");
		string view = View();
		if (view != null) output.WriteLine(view);
		List<string> run = new List<string>();
		// A label's shadow is drawn just before it, one unit down and right, and reads the same.
		List<GUI.Drawn> drawn = Screen().ToList();
		var shown = drawn.Where((d, i) => !(d.Kind == "Label" && i + 1 < drawn.Count && drawn[i + 1].Kind == "Label" && drawn[i + 1].Text == d.Text
			&& drawn[i + 1].Rect.x == d.Rect.x - 1 && drawn[i + 1].Rect.y == d.Rect.y - 1));
		foreach (string line in shown.Select(Describe).Concat(new string[] { null }))
		{
			// A run of pictures from one texture, such as the map, is one line: each picture that
			// repeats with its count, the others with their place.
			if (line != null && line.StartsWith("Texture [") && (run.Count == 0 || line.Split(']')[0] == run[0].Split(']')[0]))
			{
				run.Add(line);
				continue;
			}
			if (run.Count == 1) output.WriteLine(run[0]);
			if (run.Count > 1)
			{
				var names = run.Select(r => r.Substring(r.IndexOf(']') + 2)).GroupBy(r => r.Split(" at ")[0]);
				output.WriteLine(run[0].Split(']')[0] + "] " + string.Join(", ", names.Select(g => g.Count() > 1 ? g.Key + " x" + g.Count() : g.First())));
			}
			run.Clear();
			if (line == null) break;
			if (line.StartsWith("Texture ["))
			{
				run.Add(line);
				continue;
			}
			output.WriteLine(line);
		}
		if (Host.Drawn.Count == 0) output.WriteLine("(nothing drawn)");
		foreach (string l in Host.Log.Skip(logged)) output.WriteLine("log: " + l);
	}

	/// <summary>
	/// What the GUI drew, and the main menu's buttons, which are scene objects under the menu's
	/// hit rects rather than GUI controls: those the menu has put in front of the camera.
	/// </summary>
	static IEnumerable<GUI.Drawn> Screen()
	{
		GameObject go = GameObject.Find("MainMenu");
		MainMenu menu = go == null ? null : go.GetComponent<MainMenu>();
		if (menu != null && menu.enabled)
		{
			foreach (var (text, button, rect) in new[] { ("New Game", "mainmenu_new", menu.NewGameRect), ("Continue", "continue", menu.ContinueGameRect), ("Load", "loadgame", menu.LoadGameRect) })
				if (go.transform.FindChild(button).localPosition.z > 0) yield return new GUI.Drawn { Kind = "Button", Text = text, Rect = rect };
		}
		foreach (GUI.Drawn d in Host.Drawn) yield return d;
	}

	/// <summary>
	/// The 3D view around the player in a dungeon, as text: the collider one step away in each
	/// direction (or "open"), and the objects in reach.
	/// </summary>
	static string View()
	{
		GameObject player = GameObject.FindWithTag("Player");
		if (player == null) return null;
		Transform t = player.transform;
		Vector3 eye = t.position + new Vector3(0, 0.5f, 0);
		string[] names = { "ahead", "right", "behind", "left" };
		Vector3[] dirs = { t.forward, t.right, -t.forward, -t.right };
		var sides = names.Select((n, i) => n + ": " + (Physics.Raycast(eye, dirs[i], out RaycastHit hit, 1f) ? Plain(hit.collider.gameObject.name) : "open"));
		var near = UnityEngine.Object.FindSceneObjectsOfType(typeof(GameObject)).Cast<GameObject>()
			.Where(g => g.transform.parent != null && (g.transform.parent.name == "DynamicObjects" || g.transform.parent.name == "Monsters"))
			.Select(g => new { g.name, d = g.transform.position - t.position })
			.Where(o => new Vector2(o.d.x, o.d.z).magnitude < 1.1f)
			.Select(o => Plain(o.name) + " " + (new Vector2(o.d.x, o.d.z).magnitude < 0.3f ? "here" : names[Array.IndexOf(dirs.Select(d => Vector3.Dot(d, o.d)).ToArray(), dirs.Max(d => Vector3.Dot(d, o.d)))]));
		string facing = t.forward.z > 0.5f ? "north" : t.forward.z < -0.5f ? "south" : t.forward.x > 0 ? "east" : "west";
		return string.Format("view: at {0},{1} facing {2} | {3} | near: {4}", t.position.x, t.position.z, facing, string.Join(" | ", sides), string.Join(", ", near.DefaultIfEmpty("nothing")));
	}

	static string Plain(string name) { return name.Replace("(Clone)", ""); }

	static readonly string[] s_atlases = { "Atlases/Icons", "Atlases/Items", "Atlases/Portraits", "Atlases/World", "Atlases/Map" };

	/// <summary>The atlas entry a texture control drew, or null.</summary>
	static string EntryName(GUI.Drawn d)
	{
		foreach (TextureAtlas atlas in s_atlases.Select(a => (TextureAtlas)Host.Load(a)))
		{
			TextureAtlasEntry e = atlas.Texture.name == d.Texture ? Array.Find(atlas.Entries, x => x.UvRect == d.Uv) : null;
			if (e != null) return e.Name;
		}
		return null;
	}

	/// <summary>A control, with the atlas entry it drew where it drew one.</summary>
	static string Describe(GUI.Drawn d)
	{
		string entry = d.Texture == null ? null : EntryName(d);
		return entry == null ? d.ToString() : string.Format("Texture [{0}] {1} at {2},{3}", d.Texture, entry, d.Rect.x, d.Rect.y);
	}
}
