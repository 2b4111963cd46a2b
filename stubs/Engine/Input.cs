// Stand-in for the Unity engine (input) so the game's scripts run without it; EngineHost sets the state.
using System.Collections.Generic;

namespace UnityEngine;

public static class Input
{
	internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
	internal static HashSet<string> keys = new HashSet<string>(), keysNext = new HashSet<string>();
	internal static List<Event> events = new List<Event>(), eventsNext = new List<Event>();
	internal static Vector3 mouse;
	internal static bool held, wasHeld, down, up;
	internal static Touch[] touchList = new Touch[0];

	public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
	public static bool GetButton(string buttonName) => GetAxis(buttonName) != 0f;
	/// <summary>
	/// In this stub, a key name that is not known only gives false, unlike Unity, which throws an
	/// ArgumentException.
	/// </summary>
	public static bool GetKeyDown(string name) => keys.Contains(name.ToLowerInvariant());
	public static bool GetKeyUp(KeyCode key) => events.Exists(e => e.type == EventType.KeyUp && e.keyCode == key);
	/// <summary>
	/// Only button 0 is tracked in this stub, so buttons 1 and 2 always give false here and in
	/// GetMouseButtonUp, unlike Unity.
	/// </summary>
	public static bool GetMouseButtonDown(int button) => button == 0 && down;
	public static bool GetMouseButtonUp(int button) => button == 0 && up;
	public static Touch GetTouch(int index) => touchList[index];
	public static Vector3 mousePosition => mouse;
	public static int touchCount => touchList.Length;
	public static Touch[] touches => (Touch[])touchList.Clone();

	internal static void Next()
	{
		(keys, keysNext) = (keysNext, keys);
		(events, eventsNext) = (eventsNext, events);
		down = held && !wasHeld;
		up = !held && wasHeld;
		wasHeld = held;
	}

	internal static void End()
	{
		keys.Clear();
		events.Clear();
		down = up = false;
	}

	internal static void Clear()
	{
		End();
		axes.Clear();
		keysNext.Clear();
		eventsNext.Clear();
		mouse = default;
		held = wasHeld = false;
		touchList = new Touch[0];
	}
}

public struct Touch
{
	public TouchPhase phase { get; set; }
	public Vector2 position { get; set; }
	public Vector2 deltaPosition { get; set; }
}

public enum TouchPhase
{
	Began, Moved, Stationary, Ended, Canceled
}

public sealed class Event
{
	public static Event current { get; set; }
	public EventType type { get; set; }
	public KeyCode keyCode { get; set; }
}

public enum EventType
{
	MouseDown, MouseUp, MouseMove, MouseDrag, KeyDown, KeyUp, ScrollWheel, Repaint, Layout
}

// The engine's numbers.
public enum KeyCode
{
	None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
	Quote = 39, Comma = 44, Minus, Period, Slash,
	Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
	Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash, RightBracket, BackQuote = 96,
	A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
	Delete = 127,
	Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
	KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
	UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
	F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
	RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
	Mouse0 = 323, Mouse1, Mouse2
}
