// Stand-in for the Unity engine (object model) so the game's scripts run without it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public class Object
{
	[NonSerialized] internal bool destroyed;
	[NonSerialized] string objectName = "";

	public virtual string name { get => objectName; set => objectName = value; }

	static bool Dead(Object o) => (object)o == null || o.destroyed;
	public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
	public static bool operator !=(Object a, Object b) => !(a == b);
	public static implicit operator bool(Object o) => !Dead(o);
	public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
	public override int GetHashCode() => base.GetHashCode();
	public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";

	// Deferred to the end of the frame, or t seconds of scaled time later.
	public static void Destroy(Object obj, float t = 0f)
	{
		if (obj) EngineHost.destroys.Add((obj, Time.now + t));
	}

	public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);

	public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Serializer.Instantiate(original, position, rotation, null);
	public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Serializer.Instantiate(original, position, rotation, parent);

	// Active objects of the loaded scenes, as a T[] for typeof(T).
	public static Object[] FindObjectsOfType(Type type)
	{
		var found = new List<Object>();
		foreach (var go in EngineHost.objects)
		{
			if (!go.activeInHierarchy) continue;
			if (type.IsInstanceOfType(go)) found.Add(go);
			foreach (var c in go.components) if (type.IsInstanceOfType(c) && !c.destroyed) found.Add(c);
		}
		var result = Array.CreateInstance(type, found.Count);
		for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
		return (Object[])result;
	}

	public static void DontDestroyOnLoad(Object target)
	{
		var go = target as GameObject ?? (target as Component)?.gameObject;
		if (go == null) return;
		if (go.transform.parent != null) Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
		else go.sceneName = "DontDestroyOnLoad";
	}
}

public sealed class GameObject : Object
{
	internal readonly List<Component> components = new List<Component>();
	internal bool active = true, prefab;
	internal string sceneName;

	/// <summary>
	/// In this stub, any int is stored, unlike Unity, which rejects a layer outside 0 to 31.
	/// </summary>
	public int layer { get; set; }
	/// <summary>
	/// In this stub, any string is accepted as a tag, unlike Unity, which throws for a tag that is
	/// not defined in the project.
	/// </summary>
	public string tag { get; set; } = "Untagged";

	public GameObject(string name = "New Game Object")
	{
		this.name = name;
		components.Add(new Transform { go = this });
		sceneName = SceneManager.active;
		EngineHost.objects.Add(this);
	}

	public Transform transform => (Transform)components[0];
	public GameObject gameObject => this;
	public bool activeSelf => active;
	public bool activeInHierarchy => active && !prefab && !destroyed && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy);

	public Scene scene
	{
		get
		{
			var t = transform;
			while (t.parentT != null) t = t.parentT;
			return new Scene(t.gameObject.sceneName);
		}
	}

	public void SetActive(bool value)
	{
		if (active == value) return;
		active = value;
		Refresh();
	}

	// Wakes, enables or disables the scripts below after a change of activity.
	internal void Refresh()
	{
		foreach (var c in components.ToArray()) if (c is MonoBehaviour m) m.Refresh();
		foreach (var child in transform.children.ToArray()) child.gameObject.Refresh();
	}

	public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

	internal Component AddComponent(Type type)
	{
		foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
		{
			var req = r.type == typeof(Collider) ? typeof(BoxCollider) : r.type;
			if (!req.IsAbstract && GetComponent(req) == null) AddComponent(req);
		}
		var c = Attach(type);
		Serializer.Fill(c);
		if (c is MonoBehaviour m) EngineHost.Register(m);
		return c;
	}

	// A bare component (a Transform type replaces the Transform).
	internal Component Attach(Type type)
	{
		var c = (Component)Activator.CreateInstance(type, true);
		c.go = this;
		if (c is Transform t)
		{
			t.Take(transform);
			components[0] = t;
		}
		else components.Add(c);
		return c;
	}

	public T GetComponent<T>()
	{
		foreach (var c in components) if (c is T t && !c.destroyed) return t;
		return default;
	}

	public Component GetComponent(Type type)
	{
		foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
		return null;
	}

	public T[] GetComponents<T>() => Collect<T>(false, true).ToArray();
	public T GetComponentInChildren<T>() => Collect<T>(true, false).Find(c => true);
	public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Collect<T>(true, includeInactive).ToArray();

	internal List<T> Collect<T>(bool children, bool inactive, List<T> list = null)
	{
		list ??= new List<T>();
		if (!inactive && !activeInHierarchy) return list;
		foreach (var c in components) if (c is T t && !c.destroyed) list.Add(t);
		if (children) foreach (var child in transform.children) child.gameObject.Collect(children, inactive, list);
		return list;
	}

	internal List<T> CollectUp<T>(bool inactive)
	{
		var list = new List<T>();
		for (var t = transform; t != null; t = t.parentT) t.gameObject.Collect(false, inactive, list);
		return list;
	}

	public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => Report(Deliver(methodName, value), methodName, options);

	public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
	{
		bool any = false;
		foreach (var go in Collect<Transform>(true, false)) any |= go.gameObject.Deliver(methodName, parameter);
		Report(any, methodName, options);
	}

	internal static void Report(bool received, string methodName, SendMessageOptions options)
	{
		if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
	}

	// Calls the method on every script of this (active) object that has it.
	internal bool Deliver(string methodName, object value)
	{
		if (!activeInHierarchy) return false;
		bool any = false;
		foreach (var c in components.ToArray()) if (c is MonoBehaviour m && !m.destroyed) any |= EngineHost.Message(m, methodName, value);
		return any;
	}

	public static GameObject Find(string name) => EngineHost.objects.Find(g => g.activeInHierarchy && g.name == name);

	internal void Kill()
	{
		foreach (var child in transform.children.ToArray()) child.gameObject.Kill();
		foreach (var c in components.ToArray()) c.Kill();
		destroyed = true;
	}
}

public class Component : Object
{
	[NonSerialized] internal GameObject go;

	public GameObject gameObject => go;
	public Transform transform => go.transform;
	public override string name { get => go.name; set => go.name = value; }

	public T GetComponent<T>() => go.GetComponent<T>();
	public Component GetComponent(Type type) => go.GetComponent(type);
	public T[] GetComponents<T>() => go.GetComponents<T>();
	public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
	public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
	// Called on an inactive object, it finds nothing unless inactive ones are included.
	public T GetComponentInParent<T>(bool includeInactive = false) => includeInactive || go.activeInHierarchy ? go.CollectUp<T>(includeInactive).Find(c => true) : default;
	public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.CollectUp<T>(includeInactive).ToArray();

	public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
	public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.BroadcastMessage(methodName, parameter, options);

	public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
	{
		bool any = false;
		for (var t = transform; t != null; t = t.parentT) any |= t.gameObject.Deliver(methodName, value);
		GameObject.Report(any, methodName, options);
	}

	internal virtual void Kill() => destroyed = true;
}

public class Behaviour : Component
{
	[SerializeField] bool isEnabled = true;

	public bool enabled
	{
		get => isEnabled;
		set
		{
			if (isEnabled == value) return;
			isEnabled = value;
			(this as MonoBehaviour)?.Refresh();
		}
	}

	public bool isActiveAndEnabled => isEnabled && go.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
	// live: registered and past the host's pending batch; running: OnEnable called and no OnDisable since.
	[NonSerialized] internal bool live, awoken, running, started;

	internal void Refresh()
	{
		if (!live || destroyed) return;
		bool active = go.activeInHierarchy;
		if (active && !awoken)
		{
			awoken = true;
			EngineHost.Call(this, "Awake");
			if (destroyed) return;
			active = go.activeInHierarchy;
		}
		bool want = active && enabled;
		if (want && !running)
		{
			running = true;
			EngineHost.Call(this, "OnEnable");
		}
		else if (!want && running)
		{
			running = false;
			EngineHost.Call(this, "OnDisable");
		}
		if (!go.activeInHierarchy) StopAllCoroutines();
	}

	internal override void Kill()
	{
		if (destroyed) return;
		if (running)
		{
			running = false;
			EngineHost.Call(this, "OnDisable");
		}
		if (awoken) EngineHost.Call(this, "OnDestroy");
		StopAllCoroutines();
		CancelInvoke();
		destroyed = true;
	}

	public void Invoke(string methodName, float time) => EngineHost.AddInvoke(this, methodName, time, -1f);
	public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineHost.AddInvoke(this, methodName, time, repeatRate);
	public void CancelInvoke() => EngineHost.invokes.ForEach(i => i.dead |= i.owner == (object)this);

	// Runs at once to the first yield.
	public Coroutine StartCoroutine(IEnumerator routine)
	{
		if (!go.activeInHierarchy)
		{
			Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
			return null;
		}
		var c = new Coroutine { owner = this };
		c.stack.Push(routine);
		EngineHost.coroutines.Add(c);
		c.Step();
		return c;
	}

	public void StopCoroutine(Coroutine routine)
	{
		if (routine != null) routine.done = true;
	}

	// By name: the method of this script, with one argument or none, which StopCoroutine(name) can stop.
	public Coroutine StartCoroutine(string methodName, object value = null)
	{
		// In this stub, a name with no such method makes the Invoke below throw a
		// NullReferenceException, unlike Unity, which logs an error and starts nothing.
		var method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		var c = StartCoroutine((IEnumerator)method.Invoke(this, value == null ? null : new[] { value }));
		if (c != null) c.methodName = methodName;
		return c;
	}

	// Stops only coroutines started by that name.
	public void StopCoroutine(string methodName) => EngineHost.coroutines.ForEach(c => c.done |= c.owner == (object)this && c.methodName == methodName);

	public void StopAllCoroutines() => EngineHost.coroutines.ForEach(c => c.done |= c.owner == (object)this);

	public static void print(object message) => Debug.Log(message);
}

public class ScriptableObject : Object
{
	public ScriptableObject() => Serializer.Fill(this);
}
