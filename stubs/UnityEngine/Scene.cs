// Stand-in for the Unity engine (not Unity's code): the scene, the frame loop and the messages
// Unity sends to scripts. Host is the side a program that plays the engine's part drives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Scene
	{
		internal static readonly List<GameObject> Objects = new List<GameObject>();
		static readonly List<Object> s_destroyQueue = new List<Object>();
		static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
		static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
		internal static string PendingLevel;
		static List<Behaviour> s_loading;

		internal static Type FindType(string name)
		{
			if (!s_types.TryGetValue(name, out Type t))
			{
				t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name) ?? a.GetType("UnityEngine." + name)).FirstOrDefault(x => x != null);
				s_types[name] = t ?? throw new ArgumentException("No class named " + name);
			}
			return t;
		}

		static MethodInfo FindMethod(Type type, string name)
		{
			if (!s_methods.TryGetValue((type, name), out MethodInfo m))
			{
				for (Type t = type; t != null && m == null; t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
				s_methods[(type, name)] = m;
			}
			return m;
		}

		internal static bool HasMethod(Component c, string name) { return FindMethod(c.GetType(), name) != null; }

		/// <summary>
		/// Calls a message method by name, private ones included; false when there is none. As in
		/// Unity, an exception in a script is logged and the frame goes on.
		/// </summary>
		internal static bool Call(Component c, string name, object value = null)
		{
			MethodInfo m = FindMethod(c.GetType(), name);
			if (m == null) return false;
			object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
			try
			{
				m.Invoke(c, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException.GetType().Name + ": " + e.InnerException.Message + "\n" + e.InnerException.StackTrace);
			}
			return true;
		}

		/// <summary>Awake once the object is active in the scene, then OnEnable.</summary>
		internal static void Wake(Behaviour b)
		{
			GameObject g = b.gameObject;
			if (!g.m_inScene || !g.activeInHierarchy) return;
			if (s_loading != null)
			{
				s_loading.Add(b);
				return;
			}
			if (!b.m_awoken)
			{
				b.m_awoken = true;
				Call(b, "Awake");
			}
			if (b.enabled && b.gameObject) Call(b, "OnEnable");
		}

		static IEnumerable<Behaviour> Live()
		{
			return Objects.ToList().Where(g => g && g.activeInHierarchy).SelectMany(g => g.m_components.OfType<Behaviour>().ToList());
		}

		internal static void RunStarts()
		{
			foreach (Behaviour b in Live().Where(b => b.m_awoken && !b.m_started && b.enabled).ToList())
			{
				if (!b || !b.enabled) continue;
				b.m_started = true;
				Call(b, "Start");
			}
		}

		internal static void Broadcast(string message)
		{
			foreach (Behaviour b in Live().ToList())
				if (b && b.enabled && b.m_started) Call(b, message);
		}

		internal static void Gui(Event e)
		{
			var receivers = Live().Where(b => b.enabled && b.m_started && HasMethod(b, "OnGUI")).ToList();
			// Repaint draws back to front (highest GUI.depth first, then in scene order); input reaches
			// the front-most scripts first, in the reverse order.
			receivers = receivers.OrderByDescending(b => b.m_guiDepth).ToList();
			if (e.type != EventType.Repaint) receivers.Reverse();
			foreach (Behaviour b in receivers)
			{
				if (!b || !b.enabled) continue;
				Event.current = e;
				GUI.BeginScript(b.m_guiDepth);
				Call(b, "OnGUI");
				b.m_guiDepth = GUI.depth;
			}
			Event.current = null;
		}

		internal static void DestroyLater(Object o)
		{
			if (!s_destroyQueue.Contains(o)) s_destroyQueue.Add(o);
		}

		internal static void FlushDestroys()
		{
			while (s_destroyQueue.Count > 0)
			{
				Object o = s_destroyQueue[0];
				s_destroyQueue.RemoveAt(0);
				if (o) DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object o)
		{
			if (o is Component c && !(o is Transform))
			{
				if (c.gameObject.m_inScene && c is Behaviour b && b.m_awoken) Call(c, "OnDestroy");
				c.gameObject.m_components.Remove(c);
				c.m_destroyed = true;
				return;
			}
			GameObject go = o as GameObject ?? (o as Transform)?.gameObject;
			if (go == null)
			{
				o.m_destroyed = true;
				return;
			}
			List<GameObject> tree = go.transform.Tree().ToList();
			foreach (GameObject g in tree)
				foreach (Behaviour b in g.m_components.OfType<Behaviour>().ToList())
					if (g.m_inScene && b.m_awoken) Call(b, "OnDestroy");
			go.transform.parent = null;
			foreach (GameObject g in tree)
			{
				Objects.Remove(g);
				g.m_destroyed = true;
				foreach (Component c2 in g.m_components) c2.m_destroyed = true;
			}
		}

		internal static void LoadPendingLevel()
		{
			string level = PendingLevel;
			PendingLevel = null;
			foreach (GameObject g in Objects.Where(g => g.transform.parent == null && !g.m_persistent).ToList())
				if (g) DestroyNow(g);
			// As in Unity, the scripts of a loaded scene wake once all its objects exist.
			s_loading = new List<Behaviour>();
			try
			{
				Host.SceneBuilder(level);
			}
			finally
			{
				List<Behaviour> woken = s_loading;
				s_loading = null;
				foreach (Behaviour b in woken)
					if (b) Wake(b);
			}
		}
	}

	/// <summary>
	/// The engine's side, for the program that plays it: builds scenes, runs frames, feeds input
	/// and reads back what the GUI drew and what was logged. Not part of Unity's API.
	/// </summary>
	public static class Host
	{
		/// <summary>Builds the scene of that name; Application.LoadLevel calls it.</summary>
		public static Action<string> SceneBuilder = name => throw new InvalidOperationException("No scene " + name);

		/// <summary>The controls drawn by the last repaint.</summary>
		public static List<GUI.Drawn> Drawn { get { return GUI.s_drawn; } }

		public static readonly List<string> Log = new List<string>();

		/// <summary>An asset by its path below Resources, as a scene refers to it.</summary>
		public static Object Load(string path) { return Resources.Load(path); }

		static readonly List<Event> s_events = new List<Event>();

		/// <summary>Loads a scene at once, as the player's first scene is.</summary>
		public static void LoadLevel(string name)
		{
			Scene.PendingLevel = name;
			Scene.LoadPendingLevel();
		}

		/// <summary>A click of that mouse button at x, y in screen pixels, top-left origin.</summary>
		public static void Click(float x, float y, int button = 0)
		{
			Input.s_mouse = new Vector3(x, Screen.height - y, 0);
			s_events.Add(new Event { type = EventType.MouseDown, button = button, mousePosition = new Vector2(x, y) });
			s_events.Add(new Event { type = EventType.MouseUp, button = button, mousePosition = new Vector2(x, y) });
		}

		/// <summary>A key pressed for one frame.</summary>
		public static void Key(KeyCode key)
		{
			Input.s_keys.Add(key);
			s_events.Add(new Event { type = EventType.KeyDown, keyCode = key });
		}

		/// <summary>Calls a method by name on an object's scripts, as OnMouseUpAsButton or a ContextMenu is.</summary>
		public static bool Send(GameObject target, string message)
		{
			bool received = false;
			foreach (Component c in target.m_components.ToList())
				received |= Scene.Call(c, message);
			return received;
		}

		/// <summary>One frame: Start, Update, LateUpdate, OnGUI for each input event and to repaint, then destroys.</summary>
		public static void Frame()
		{
			Time.Advance();
			Scene.RunStarts();
			Scene.Broadcast("Update");
			Scene.RunStarts();
			Scene.Broadcast("LateUpdate");
			List<Event> events = s_events.ToList();
			s_events.Clear();
			foreach (Event e in events)
				Scene.Gui(e);
			GUI.s_drawn.Clear();
			Scene.Gui(new Event { type = EventType.Repaint, mousePosition = new Vector2(Input.s_mouse.x, Screen.height - Input.s_mouse.y) });
			Input.s_keys.Clear();
			Scene.FlushDestroys();
			if (Scene.PendingLevel != null) Scene.LoadPendingLevel();
		}
	}
}
