// Stand-in for the Unity engine (application, prefs, log, editor attributes) so the game's scripts run without it.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public static class Application
{
	/// <summary>
	/// Fixed values here: isEditor is always false and isPlaying always true, whereas Unity reports
	/// whether the game runs inside the Editor and whether it is in play mode.
	/// </summary>
	public static bool isEditor => false;
	public static bool isPlaying => true;
	public static SystemLanguage systemLanguage => EngineHost.systemLanguage;
	/// <summary>
	/// Only hands a line to EngineHost.Write; Unity opens the URL.
	/// </summary>
	public static void OpenURL(string url) => EngineHost.Write("OpenURL: " + url);
}

// In memory only.
public static class PlayerPrefs
{
	internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();

	public static bool HasKey(string key) => values.ContainsKey(key);
	public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
	public static void SetInt(string key, int value) => values[key] = value;
	public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
	public static void SetString(string key, string value) => values[key] = value;
}

public static class Debug
{
	public static void Log(object message) => EngineHost.Write(message?.ToString() ?? "Null");
	public static void LogWarning(object message) => EngineHost.Write("Warning: " + (message ?? "Null"));
	public static void LogError(object message) => EngineHost.Write("Error: " + (message ?? "Null"));
	/// <summary>
	/// Only writes a line; Unity pauses the Editor here.
	/// </summary>
	public static void Break() => EngineHost.Write("Debug.Break");
}

// Editor drawing: nothing to do.
public static class Gizmos
{
	public static Color color { get; set; }
	public static void DrawLine(Vector3 from, Vector3 to) { }
	public static void DrawSphere(Vector3 center, float radius) { }
	public static void DrawWireSphere(Vector3 center, float radius) { }
}

public class GUIStyle
{
	public int fontSize { get; set; }
	public TextAnchor alignment { get; set; }
	public GUIStyleState normal { get; set; } = new GUIStyleState();
}

public class GUIStyleState
{
	public Color textColor { get; set; }
}

public enum TextAnchor
{
	UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
}

public struct LayerMask
{
	static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "PlayerDead", "Projectile" };
	int mask;

	public static implicit operator int(LayerMask mask) => mask.mask;
	public static implicit operator LayerMask(int value) => new LayerMask { mask = value };
	public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
}

public enum SendMessageOptions
{
	RequireReceiver, DontRequireReceiver
}

public enum RuntimePlatform
{
	OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
}

public enum SystemLanguage
{
	Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
	French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian,
	Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese,
	ChineseSimplified, ChineseTraditional, Unknown
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

[AttributeUsage(AttributeTargets.Field)]
public sealed class HideInInspector : Attribute { }

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public sealed class HeaderAttribute : Attribute
{
	/// <summary>
	/// This and the other attribute constructors here drop the header, tooltip, range, line counts
	/// and height they are given; Unity's attributes keep them in public fields.
	/// </summary>
	public HeaderAttribute(string header) { }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class TooltipAttribute : Attribute
{
	public TooltipAttribute(string tooltip) { }
}

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public sealed class SpaceAttribute : Attribute
{
	public SpaceAttribute() { }
	public SpaceAttribute(float height) { }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class RangeAttribute : Attribute
{
	public RangeAttribute(float min, float max) { }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class TextAreaAttribute : Attribute
{
	public TextAreaAttribute(int minLines, int maxLines) { }
}

// AddComponent adds the required component first when it is missing.
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
	internal readonly Type type;

	public RequireComponent(Type requiredComponent) => type = requiredComponent;
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class SelectionBaseAttribute : Attribute { }

[AttributeUsage(AttributeTargets.Class)]
public sealed class ExecuteInEditMode : Attribute { }

[AttributeUsage(AttributeTargets.Class)]
public sealed class CreateAssetMenuAttribute : Attribute
{
	public string fileName { get; set; }
	public string menuName { get; set; }
	public int order { get; set; }
}
