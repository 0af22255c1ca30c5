// Stand-in for the Unity engine (not Unity's code): time, screen, log, application, saved
// preferences and ray casts against box colliders.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	/// <summary>The host advances time by a fixed step each frame.</summary>
	public static class Time
	{
		public const float Step = 0.1f;
		public static float time { get; private set; }
		public static float deltaTime { get { return Step; } }
		public static float fixedDeltaTime { get { return Step; } }
		public static float realtimeSinceStartup { get { return time; } }
		internal static void Advance() { time += Step; }
	}

	public static class Screen
	{
		public static int width { get { return 320; } }
		public static int height { get { return 240; } }
	}

	/// <summary>To standard error, and to the host's log.</summary>
	public static class Debug
	{
		public static void Log(object message) { Write(message); }
		public static void LogWarning(object message) { Write("Warning: " + message); }
		public static void LogError(object message) { Write("Error: " + message); }

		static void Write(object message)
		{
			string s = message == null ? "Null" : message.ToString();
			Host.Log.Add(s);
			Console.Error.WriteLine(s);
		}
	}

	public static class Application
	{
		/// <summary>The save folder: $GAME_SAVE_PATH, else a folder under the user's home.</summary>
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_SAVE_PATH");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game-saves");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>The host loads the scene at the end of this frame.</summary>
		public static void LoadLevel(string name) { Scene.PendingLevel = name; }

		public static void OpenURL(string url) { Debug.Log("[open url] " + url); }
		public static void CaptureScreenshot(string filename) { Debug.Log("[screenshot] " + filename); }
	}

	/// <summary>Kept in a file in the save folder, written on every change.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "prefs.txt"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if (s_values == null || s_path != FilePath)
				{
					s_path = FilePath;
					s_values = File.Exists(s_path) ? File.ReadAllLines(s_path).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();
				}
				return s_values;
			}
		}
		static string s_path;

		static void Set(string key, string value)
		{
			Values[key] = value;
			File.WriteAllLines(FilePath, s_values.Select(p => p.Key + "\t" + p.Value));
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue = 0) { return HasKey(key) ? int.Parse(Values[key], CultureInfo.InvariantCulture) : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0) { return HasKey(key) ? float.Parse(Values[key], CultureInfo.InvariantCulture) : defaultValue; }
		public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
	}

	public static class Physics
	{
		/// <summary>The nearest enabled box collider of an active object on the ray within the distance, ignoring layers outside the mask.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = -1)
		{
			hitInfo = default(RaycastHit);
			Vector3 d = direction.normalized;
			float best = distance;
			foreach (GameObject g in Scene.Objects.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0))
			{
				foreach (BoxCollider box in g.m_components.OfType<BoxCollider>().Where(b => b.enabled))
				{
					float t = Hit(box, origin, d);
					if (t >= 0 && t <= best)
					{
						best = t;
						hitInfo = new RaycastHit { collider = box, distance = t };
					}
				}
			}
			return hitInfo.collider != null;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = -1)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask);
		}

		/// <summary>Distance along the ray to the box, in the box's own space; -1 for a miss.</summary>
		static float Hit(BoxCollider box, Vector3 origin, Vector3 d)
		{
			Transform t = box.transform;
			Vector3 o = t.InverseTransformPoint(origin) - box.center;
			Vector3 dir = t.InverseTransformPoint(origin + d) - box.center - o;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			float[] os = { o.x, o.y, o.z }, ds = { dir.x, dir.y, dir.z }, hs = { box.size.x / 2, box.size.y / 2, box.size.z / 2 };
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(ds[i]) < 1e-9f)
				{
					if (Math.Abs(os[i]) > hs[i]) return -1;
					continue;
				}
				float a = (-hs[i] - os[i]) / ds[i], b = (hs[i] - os[i]) / ds[i];
				near = Math.Max(near, Math.Min(a, b));
				far = Math.Min(far, Math.Max(a, b));
			}
			// As in Unity, a ray that starts inside a box does not hit it.
			if (near > far || near < 0) return -1;
			return near;
		}
	}
}
