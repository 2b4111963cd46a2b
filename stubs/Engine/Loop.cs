// Stand-in for the Unity engine (message loop, time, host side) so the game's scripts run without it.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine;

// The host's side: frames, scene builders, input, and a clean slate between runs. Nothing in the game calls it.
public static class EngineHost
{
	public static float frameTime = 0.02f;
	public static SystemLanguage systemLanguage = SystemLanguage.English;
	public static readonly List<string> log = new List<string>();
	public static bool echo = true;
	public static Vector2 screenSize = new Vector2(800, 600);

	internal static readonly List<GameObject> objects = new List<GameObject>();
	internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>(), pending = new List<MonoBehaviour>();
	internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
	internal static readonly List<Invocation> invokes = new List<Invocation>();
	internal static readonly List<(Object obj, double at)> destroys = new List<(Object, double)>();
	static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
	static readonly Dictionary<(Type, string), (MethodInfo method, ParameterInfo[] ps)[]> methods = new Dictionary<(Type, string), (MethodInfo, ParameterInfo[])[]>();
	internal static string nextScene;
	internal static bool playing;
	internal static int frame;

	// Destroys everything without calling scripts, and clears all state.
	public static void Reset(string firstScene = "Loader")
	{
		foreach (var go in objects)
		{
			go.components.ForEach(c => c.destroyed = true);
			go.destroyed = true;
		}
		objects.Clear();
		behaviours.Clear();
		pending.Clear();
		coroutines.Clear();
		invokes.Clear();
		destroys.Clear();
		scenes.Clear();
		log.Clear();
		PlayerPrefs.values.Clear();
		Input.Clear();
		Physics.ignored.Clear();
		Time.now = Time.real = Time.fixedNow = 0;
		Time.delta = Time.realDelta = 0f;
		Time.scale = 1f;
		Time.fixedStep = 0.02f;
		DG.Tweening.DOTween.Clear();
		LeChuckAPI.LeChuckAPI.Clear();
		Random.Seed();
		Event.current = null;
		frame = 0;
		nextScene = null;
		playing = false;
		frameTime = 0.02f;
		systemLanguage = SystemLanguage.English;
		screenSize = new Vector2(800, 600);
		SceneManager.active = firstScene;
	}

	public static void RegisterScene(string name, Action build) => scenes[name] = build;

	public static void Frame()
	{
		playing = true;
		frame++;
		Input.Next();
		Flush();
		foreach (var m in behaviours.ToArray())
			if (m.running && !m.started && !m.destroyed)
			{
				m.started = true;
				Call(m, "Start");
			}
		Time.realDelta = frameTime;
		Time.real += frameTime;
		Time.delta = frameTime * Time.scale;
		Time.now += Time.delta;
		while (Time.fixedNow + Time.fixedStep <= Time.now + 1e-6)
		{
			Time.fixedNow += Time.fixedStep;
			Time.inFixed = true;
			Pass("FixedUpdate");
			Resume(c => c.wait is WaitForFixedUpdate);
			Time.inFixed = false;
		}
		Pass("Update");
		Resume(Ready);
		foreach (var i in invokes.ToArray())
		{
			if (i.dead || frame <= i.frame || Time.now < i.at - 1e-6) continue;
			if (i.rate > 0f) i.at += i.rate;
			else i.dead = true;
			Run(i.method, i.owner, null);
		}
		invokes.RemoveAll(i => i.dead || !i.owner);
		DG.Tweening.DOTween.Tick();
		Pass("LateUpdate");
		// In this stub, OnGUI runs once for each queued input event, so in a frame with none it is
		// not called at all, unlike Unity, which also calls it for layout and repaint every frame.
		foreach (var e in Input.events)
		{
			Event.current = e;
			Pass("OnGUI");
		}
		Event.current = null;
		Resume(c => c.wait is WaitForEndOfFrame);
		var due = destroys.FindAll(d => d.at <= Time.now + 1e-6);
		destroys.RemoveAll(d => d.at <= Time.now + 1e-6);
		due.ForEach(d => DestroyNow(d.obj));
		if (nextScene != null) LoadPendingScene();
		Input.End();
		behaviours.RemoveAll(m => m.destroyed);
		coroutines.RemoveAll(c => c.done);
		objects.RemoveAll(g => g.destroyed);
		playing = false;
	}

	public static void Frames(int n)
	{
		for (int i = 0; i < n; i++) Frame();
	}

	public static void Run(float seconds)
	{
		double end = Time.real + seconds - 1e-6;
		while (Time.real < end) Frame();
	}

	public static bool RunUntil(Func<bool> done, float maxSeconds = 60f)
	{
		double end = Time.real + maxSeconds - 1e-6;
		while (!done() && Time.real < end) Frame();
		return done();
	}

	// Out of every scene, never woken or updated: only Instantiate'd.
	public static GameObject Prefab(GameObject go)
	{
		if (go.transform.parentT != null) go.transform.SetParent(null, false);
		go.prefab = true;
		go.sceneName = null;
		go.Refresh();
		return go;
	}

	public static void SetAxis(string name, float value) => Input.axes[name] = value;
	public static void PressKey(string key) => Input.keysNext.Add(key.ToLowerInvariant());
	public static void KeyUp(KeyCode key) => Input.eventsNext.Add(new Event { type = EventType.KeyUp, keyCode = key });
	public static void KeyDown(KeyCode key) => Input.eventsNext.Add(new Event { type = EventType.KeyDown, keyCode = key });

	public static void SetMouse(Vector3 position, bool button0)
	{
		Input.mouse = position;
		Input.held = button0;
	}

	public static void SetTouches(params Touch[] touches) => Input.touchList = touches ?? new Touch[0];

	internal static void Write(string line)
	{
		log.Add(line);
		if (echo) Console.WriteLine(line);
	}

	internal static void Exception(Exception e)
	{
		log.Add(e.GetType().Name + ": " + e.Message);
		if (echo) Console.WriteLine(e);
	}

	// Woken at once while the loop runs; host-made ones at the start of the next frame or after their scene builder.
	internal static void Register(MonoBehaviour m)
	{
		behaviours.Add(m);
		if (!playing) pending.Add(m);
		else
		{
			m.live = true;
			m.Refresh();
		}
	}

	static void Flush()
	{
		while (pending.Count > 0)
		{
			var batch = pending.ToArray();
			pending.Clear();
			foreach (var m in batch) m.live = true;
			foreach (var m in batch) m.Refresh();
		}
	}

	static void LoadPendingScene()
	{
		string name = nextScene;
		nextScene = null;
		foreach (var go in objects.ToArray())
			if (!go.destroyed && go.transform.parentT == null && !go.prefab && go.sceneName == SceneManager.active) DestroyNow(go);
		objects.RemoveAll(g => g.destroyed);
		SceneManager.active = name;
		if (!scenes.TryGetValue(name, out var build)) return;
		playing = false;
		try
		{
			build();
		}
		finally
		{
			playing = true;
		}
		Flush();
	}

	internal static void DestroyNow(Object o)
	{
		if (!o) return;
		if (o is GameObject go)
		{
			go.Kill();
			go.transform.parentT?.children.RemoveAll(t => ReferenceEquals(t, go.transform));
		}
		else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
		else if (o is Component c)
		{
			c.Kill();
			c.go.components.RemoveAll(x => ReferenceEquals(x, c));
		}
		else o.destroyed = true;
	}

	static void Pass(string message)
	{
		foreach (var m in behaviours.ToArray()) if (m.running && m.started && !m.destroyed) Call(m, message);
	}

	static void Resume(Func<Coroutine, bool> ready)
	{
		foreach (var c in coroutines.ToArray())
		{
			if (c.done) continue;
			if (!c.owner || !c.owner.gameObject.activeInHierarchy) c.done = true;
			else if (ready(c)) c.Step();
		}
	}

	static bool Ready(Coroutine c)
	{
		if (frame <= c.frame) return false;
		switch (c.wait)
		{
			case WaitForFixedUpdate:
			case WaitForEndOfFrame:
				return false;
			case WaitForSeconds:
				return Time.now >= c.until - 1e-6;
			case CustomYieldInstruction y:
				return !y.keepWaiting;
			case Coroutine other:
				return other.done;
			default:
				return true;
		}
	}

	// Methods of that name with at most one parameter, most derived class first, any access.
	static (MethodInfo method, ParameterInfo[] ps)[] Methods(Type type, string name)
	{
		if (methods.TryGetValue((type, name), out var found)) return found;
		var list = new List<(MethodInfo, ParameterInfo[])>();
		for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (mi.Name == name && !mi.ContainsGenericParameters && mi.GetParameters().Length <= 1) list.Add((mi, mi.GetParameters()));
		return methods[(type, name)] = list.ToArray();
	}

	/// <summary>
	/// A Start declared as an IEnumerator is only invoked here, which runs none of its body, since
	/// the returned enumerator is dropped; Unity runs such a Start as a coroutine.
	/// </summary>
	internal static void Call(MonoBehaviour m, string message)
	{
		foreach (var (mi, ps) in Methods(m.GetType(), message))
			if (ps.Length == 0)
			{
				Run(mi, m, null);
				return;
			}
	}

	internal static bool Message(MonoBehaviour m, string name, object value)
	{
		foreach (var (mi, ps) in Methods(m.GetType(), name))
		{
			var p = ps.Length == 0 ? null : ps[0].ParameterType;
			if (p != null && (value == null ? p.IsValueType : !p.IsInstanceOfType(value))) continue;
			Run(mi, m, p == null ? null : new[] { value });
			return true;
		}
		return false;
	}

	static void Run(MethodInfo mi, object target, object[] args)
	{
		try
		{
			mi.Invoke(target, args);
		}
		catch (TargetInvocationException e)
		{
			Exception(e.InnerException);
		}
	}

	internal static void AddInvoke(MonoBehaviour m, string name, float time, float rate)
	{
		var mi = Array.Find(Methods(m.GetType(), name), x => x.ps.Length == 0).method;
		if (mi == null) Debug.LogError("Trying to Invoke method: " + m.GetType().Name + "." + name + " couldn't be called.");
		else invokes.Add(new Invocation { owner = m, method = mi, at = Time.now + time, rate = rate, frame = frame });
	}
}

internal sealed class Invocation
{
	public MonoBehaviour owner;
	public MethodInfo method;
	public double at;
	public float rate;
	public int frame;
	public bool dead;
}

public static class Time
{
	internal static double now, real, fixedNow;
	internal static float delta, realDelta, scale = 1f, fixedStep = 0.02f;
	internal static bool inFixed;

	public static float time => (float)(inFixed ? fixedNow : now);
	public static float deltaTime => inFixed ? fixedStep : delta;
	public static float fixedDeltaTime { get => fixedStep; set => fixedStep = value; }
	public static float timeScale { get => scale; set => scale = value; }
	public static float unscaledTime => (float)real;
	public static float unscaledDeltaTime => realDelta;
}
