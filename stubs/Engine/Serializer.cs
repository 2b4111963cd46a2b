// Stand-in for the Unity engine (serialized fields, Instantiate) so the game's scripts run without it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine;

internal static class Serializer
{
	const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
	static readonly Assembly engine = typeof(Object).Assembly;
	static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

	// What the engine serializes: public or [SerializeField] fields of serializable types, not [NonSerialized] or readonly;
	// the stand-in's own classes keep all their fields but the [NonSerialized] and readonly ones.
	internal static FieldInfo[] Fields(Type type)
	{
		if (fields.TryGetValue(type, out var found)) return found;
		var list = new List<FieldInfo>();
		for (var t = type; t != null && t != typeof(object); t = t.BaseType)
			foreach (var f in t.GetFields(Declared))
				if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && (t.Assembly == engine || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType, false)))
					list.Add(f);
		return fields[type] = list.ToArray();
	}

	static bool Serializable(Type t, bool element)
	{
		if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
		if (t.IsArray) return !element && t.GetArrayRank() == 1 && Serializable(t.GetElementType(), true);
		if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return !element && Serializable(t.GetGenericArguments()[0], true);
		if (t.Assembly == engine && t.IsValueType) return true;
		return !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
	}

	static object New(Type t) => t.IsValueType || t.GetConstructor(Declared, Type.EmptyTypes) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

	// As the engine's serializer leaves them: no null strings, arrays, Lists or serializable class fields.
	internal static void Fill(object o, int depth = 0)
	{
		foreach (var f in Fields(o.GetType()))
		{
			Type t = f.FieldType;
			object v = f.GetValue(o);
			// Fill goes at most seven levels deep (depth 0 to 6), whereas Unity's serializer stops
			// at ten levels.
			if (typeof(Object).IsAssignableFrom(t) || t.IsValueType || depth > 6 || !Serializable(t, false)) continue;
			if (v == null) f.SetValue(o, v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : New(t));
			if (!(v is string || v is IList)) Fill(v, depth + 1);
		}
	}

	internal static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
	{
		var source = original as GameObject ?? (original as Component)?.gameObject;
		// Unity's Instantiate clones any Object, ScriptableObjects included; this stub throws for
		// anything that is neither a GameObject nor a Component.
		if (source == null) throw new ArgumentException("Instantiate: only GameObjects and components are cloned here");
		var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
		var pairs = new List<(Component, Component)>();
		var root = Copy(source, map, pairs);
		root.name = source.name + "(Clone)";
		foreach (var (a, b) in pairs)
			foreach (var f in Fields(a.GetType())) f.SetValue(b, CopyValue(f.GetValue(a), map, 0));
		root.sceneName = SceneManager.active;
		if (parent != null) root.transform.SetParent(parent, false);
		root.transform.position = position;
		root.transform.rotation = rotation;
		foreach (var (a, b) in pairs) if (b is MonoBehaviour m) EngineHost.Register(m);
		return (T)map[original];
	}

	static GameObject Copy(GameObject g, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
	{
		var c = new GameObject(g.name) { active = g.active, layer = g.layer, tag = g.tag };
		map[g] = c;
		foreach (var a in g.components)
		{
			var b = a is Transform && a.GetType() == typeof(Transform) ? c.transform : c.Attach(a.GetType());
			map[a] = b;
			pairs.Add((a, b));
		}
		foreach (var child in g.transform.children)
		{
			var t = Copy(child.gameObject, map, pairs).transform;
			t.parentT = c.transform;
			c.transform.children.Add(t);
		}
		return c;
	}

	// Values copied, serializable classes, arrays and Lists deep-copied, references into the clone remapped.
	static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
	{
		switch (v)
		{
			case null:
			case string:
				return v;
			case Object o:
				return map.TryGetValue(o, out var m) ? m : o;
			case Delegate d:
				return d.Target is Object target && map.TryGetValue(target, out var t) ? Delegate.CreateDelegate(d.GetType(), t, d.Method) : d;
			case Array a:
				var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return array;
			case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
				var list = (IList)Activator.CreateInstance(v.GetType());
				foreach (var e in l) list.Add(CopyValue(e, map, depth + 1));
				return list;
		}
		var type = v.GetType();
		if (type.IsPrimitive || type.IsEnum || (type.IsValueType && type.Assembly == engine) || depth > 7 || !Serializable(type, false)) return v;
		var copy = New(type);
		foreach (var f in Fields(type)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
		return copy;
	}
}
