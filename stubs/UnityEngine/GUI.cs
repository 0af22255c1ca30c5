// Stand-in for the Unity engine (not Unity's code): immediate-mode GUI and input. Each control
// records what it drew in the repaint pass; buttons and sliders answer the host's clicks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum EventType { MouseDown, MouseUp, KeyDown, Repaint, Used }

	public enum TextAlignment { Left, Center, Right }

	public enum FilterMode { Point, Bilinear }

	public enum TextureFormat { RGB24 }

	public enum KeyCode
	{
		None = 0, Return = 13, Escape = 27, Space = 32, Plus = 43, Minus = 45,
		A = 97, D = 100, E = 101, M = 109, Q = 113, S = 115, W = 119, X = 120, Z = 122,
		KeypadMinus = 269, KeypadPlus = 270,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, F12 = 293,
	}

	public class Event
	{
		public EventType type;
		public int button;
		public KeyCode keyCode;
		public Vector2 mousePosition;

		public static Event current;

		public bool isKey { get { return type == EventType.KeyDown; } }
		public void Use() { type = EventType.Used; }

		public static Event KeyboardEvent(string key)
		{
			// Only a bare KeyCode name parses here, in any letter case; Unity's KeyboardEvent also
			// reads modifier prefixes such as ^, %, # and &, which make Enum.Parse throw here.
			return new Event { type = EventType.KeyDown, keyCode = (KeyCode)Enum.Parse(typeof(KeyCode), key, true) };
		}

		public override bool Equals(object o)
		{
			Event e = o as Event;
			return e != null && e.type == type && (isKey ? e.keyCode == keyCode : e.mousePosition == mousePosition);
		}

		public override int GetHashCode() { return type.GetHashCode() ^ keyCode.GetHashCode(); }
	}

	public static class Input
	{
		internal static Vector3 s_mouse;
		internal static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();

		/// <summary>Screen pixels, bottom-left origin.</summary>
		public static Vector3 mousePosition { get { return s_mouse; } }
		public static bool GetKey(KeyCode key) { return s_keys.Contains(key); }
	}

	public class GUIContent
	{
		public string text;
		public GUIContent(string text) { this.text = text; }
	}

	public class GUIStyle
	{
		public const float CharWidth = 6, LineHeight = 12;
		public string name;

		/// <summary>A fixed-width character cell a character; a line of text high.</summary>
		public Vector2 CalcSize(GUIContent content)
		{
			string[] lines = (content.text ?? string.Empty).Split('\n');
			return new Vector2(lines.Max(l => l.Length) * CharWidth, lines.Length * LineHeight);
		}
	}

	public class GUISkin : ScriptableObject
	{
		readonly Dictionary<string, GUIStyle> m_styles = new Dictionary<string, GUIStyle>();

		public GUIStyle GetStyle(string styleName)
		{
			// An unknown name makes and keeps a new style of that name here; Unity logs that it
			// cannot find the style and returns the skin's error style.
			if (!m_styles.TryGetValue(styleName, out GUIStyle s))
				m_styles[styleName] = s = new GUIStyle { name = styleName };
			return s;
		}
	}

	public static class GUI
	{
		/// <summary>What one control drew: its kind, text or texture, and its rect in screen pixels.</summary>
		public class Drawn
		{
			public string Kind, Text, Texture;
			public Rect Rect, Uv;
			public Color Color;
			public override string ToString()
			{
				return string.Format("{0} \"{1}\"{2} at {3},{4} {5}x{6}", Kind, Text, Texture == null ? "" : " [" + Texture + "]", Rect.x, Rect.y, Rect.width, Rect.height);
			}
		}

		internal static readonly List<Drawn> s_drawn = new List<Drawn>();
		static readonly Stack<Vector2> s_groups = new Stack<Vector2>();
		static GUISkin s_defaultSkin;

		public static Color color = Color.white;
		public static Color contentColor = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		/// <summary>Null sets the default skin back, as in Unity.</summary>
		public static GUISkin skin
		{
			get { return s_skin; }
			set { s_skin = value ?? (s_defaultSkin ?? (s_defaultSkin = ScriptableObject.CreateInstance<GUISkin>())); }
		}
		static GUISkin s_skin;
		public static int depth;

		internal static void BeginScript(int scriptDepth)
		{
			color = contentColor = Color.white;
			matrix = Matrix4x4.identity;
			skin = null;
			depth = scriptDepth;
			s_groups.Clear();
		}

		static Vector2 Offset { get { return s_groups.Count == 0 ? new Vector2(0, 0) : s_groups.Peek(); } }

		public static void BeginGroup(Rect r) { s_groups.Push(Offset + new Vector2(r.x, r.y)); }
		public static void EndGroup() { if (s_groups.Count > 0) s_groups.Pop(); }

		static Rect ToScreen(Rect r)
		{
			Vector2 o = Offset;
			Vector3 a = matrix.MultiplyPoint(new Vector3(r.x + o.x, r.y + o.y, 0));
			Vector3 b = matrix.MultiplyPoint(new Vector3(r.xMax + o.x, r.yMax + o.y, 0));
			return new Rect(a.x, a.y, b.x - a.x, b.y - a.y);
		}

		/// <summary>The mouse in this control's coordinates.</summary>
		static Vector2 Mouse()
		{
			Vector3 p = matrix.InversePoint(Event.current.mousePosition);
			return new Vector2(p.x, p.y) - Offset;
		}

		static void Record(string kind, Rect r, string text, Texture tex = null, Rect uv = default(Rect))
		{
			if (Event.current == null || Event.current.type != EventType.Repaint) return;
			s_drawn.Add(new Drawn { Kind = kind, Text = text ?? string.Empty, Texture = tex == null ? null : tex.name, Rect = ToScreen(r), Uv = uv, Color = color });
		}

		/// <summary>True on a mouse event inside the rect; the event is used.</summary>
		static bool Hit(Rect r, EventType type)
		{
			Event e = Event.current;
			if (e == null || e.type != type || !r.Contains(Mouse())) return false;
			e.Use();
			return true;
		}

		public static bool Button(Rect r, string text)
		{
			Record("Button", r, text);
			// Any mouse-up inside the rect returns true here, even with no press on the button
			// first; Unity needs the press to have started on the same control.
			Hit(r, EventType.MouseDown);
			return Hit(r, EventType.MouseUp);
		}

		public static void Box(Rect r, string text) { Record("Box", r, text); }
		public static void Label(Rect r, string text) { Record("Label", r, text); }

		public static string TextArea(Rect r, string text)
		{
			Record("TextArea", r, text);
			// Keys never edit the text here; Unity's TextArea returns the text as typed into it.
			return text;
		}

		public static void DrawTexture(Rect r, Texture image) { Record("Texture", r, null, image, new Rect(0, 0, 1, 1)); }
		public static void DrawTextureWithTexCoords(Rect r, Texture image, Rect uv) { Record("Texture", r, null, image, uv); }

		/// <summary>A click inside sets the value from where it fell, left to right.</summary>
		public static float HorizontalSlider(Rect r, float value, float left, float right)
		{
			return Slide(r, value, 0, left, right, "Slider", true);
		}

		public static float HorizontalScrollbar(Rect r, float value, float size, float left, float right)
		{
			return Slide(r, value, size, left, right, "Scrollbar", true);
		}

		public static float VerticalScrollbar(Rect r, float value, float size, float top, float bottom)
		{
			return Slide(r, value, size, top, bottom, "Scrollbar", false);
		}

		static float Slide(Rect r, float value, float size, float from, float to, string kind, bool horizontal)
		{
			Record(kind, r, value.ToString("0.##"));
			Vector2 m = Event.current == null ? new Vector2(0, 0) : Mouse();
			if (Hit(r, EventType.MouseDown) || Hit(r, EventType.MouseUp))
			{
				// The thumb (size long) is centred where the click falls, as when it is dragged there.
				float t = horizontal ? (m.x - r.x) / r.width : (m.y - r.y) / r.height;
				value = Mathf.Clamp(from + (to - from) * t - size / 2, from, to - size);
			}
			return value;
		}
	}
}
