// Stand-in for the Unity engine (not Unity's code): Instantiate copies as Unity does. A
// GameObject tree is copied with its components; serialized fields of plain [Serializable]
// classes, arrays and lists are copied deeply; references to assets are kept; references inside
// the copied tree point at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				// A null original reaches here and fails with NullReferenceException from GetType,
				// where Unity's Instantiate throws ArgumentException.
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				map[original] = copy;
				CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject root = CopyTree(src, null, map);
			foreach (var pair in map.ToList())
				if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
			root.name = src.name + "(Clone)";
			if (position.HasValue) root.transform.position = position.Value;
			if (rotation.HasValue) root.transform.rotation = rotation.Value;
			List<GameObject> tree = root.transform.Tree().ToList();
			foreach (GameObject g in tree)
			{
				g.m_inScene = true;
				Scene.Objects.Add(g);
			}
			foreach (GameObject g in tree)
				foreach (Behaviour b in g.m_components.OfType<Behaviour>().ToList())
					Scene.Wake(b);
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			GameObject copy = new GameObject(src.name, false) { tag = src.tag, layer = src.layer };
			copy.m_activeSelf = src.m_activeSelf;
			map[src] = copy;
			map[src.transform] = copy.transform;
			copy.transform.localPosition = src.transform.localPosition;
			copy.transform.localRotation = src.transform.localRotation;
			copy.transform.localScale = src.transform.localScale;
			if (parent != null)
			{
				copy.transform.parent = parent;
				copy.transform.localPosition = src.transform.localPosition;
				copy.transform.localRotation = src.transform.localRotation;
			}
			foreach (Component c in src.m_components.Where(c => !(c is Transform)))
			{
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.Attach(cc);
				map[c] = cc;
				if (c is Behaviour) ((Behaviour)cc).enabled = ((Behaviour)c).enabled;
			}
			foreach (Transform child in src.transform)
				CopyTree(child.gameObject, copy.transform, map);
			return copy;
		}

		/// <summary>The fields Unity serializes: public or [SerializeField] ones of a game class; the values of an engine class.</summary>
		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(Transform); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsInitOnly || f.IsNotSerialized) continue;
					if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (!engine && !Serializable(f.FieldType)) continue;
					f.SetValue(to, Copy(f.GetValue(from), map));
				}
			}
		}

		/// <summary>
		/// As Unity does for a new script or asset: serialized fields of a game class that are
		/// null get an empty string, array or list, or a new instance of their [Serializable] class.
		/// </summary>
		internal static void Init(object target, int depth = 0)
		{
			if (depth > 7 || target.GetType().Assembly == typeof(Object).Assembly) return;
			for (Type t = target.GetType(); t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					Type ft = f.FieldType;
					if (f.IsInitOnly || f.IsNotSerialized || f.GetValue(target) != null || !Serializable(ft) || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
					if (ft == typeof(string)) f.SetValue(target, string.Empty);
					else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType) f.SetValue(target, Activator.CreateInstance(ft));
					else if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft))
					{
						object o = Activator.CreateInstance(ft, true);
						Init(o, depth + 1);
						f.SetValue(target, o);
					}
				}
			}
		}

		static bool Serializable(Type type)
		{
			if (type.IsArray) return Serializable(type.GetElementType());
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(type.GetGenericArguments()[0]);
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
				|| (type.Assembly == typeof(Object).Assembly && type.IsValueType)
				|| (type.IsSerializable && !type.IsGenericType && type.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(type));
		}

		static object Copy(object value, Dictionary<object, object> map)
		{
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
			if (value is Object)
				return map.TryGetValue(value, out object mapped) ? mapped : value;
			Type type = value.GetType();
			if (value is Array a)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(Copy(a.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && type.IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object o in list) copy.Add(Copy(o, map));
				return copy;
			}
			if (type.Assembly == typeof(Object).Assembly && type.IsValueType) return value;
			object obj = Activator.CreateInstance(type, true);
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
					if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) && Serializable(f.FieldType))
						f.SetValue(obj, Copy(f.GetValue(value), map));
			return obj;
		}
	}
}
