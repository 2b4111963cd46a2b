// Stand-in for the engine's Color so that the game's scripts run without it.
namespace UnityEngine;

public struct Color
{
	public float r, g, b, a;

	public Color(float r, float g, float b, float a)
	{
		this.r = r;
		this.g = g;
		this.b = b;
		this.a = a;
	}

	public static Color white => new Color(1f, 1f, 1f, 1f);
	public static Color black => new Color(0f, 0f, 0f, 1f);
	public static Color red => new Color(1f, 0f, 0f, 1f);
	public static Color cyan => new Color(0f, 1f, 1f, 1f);
	public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);
	public static Color clear => new Color(0f, 0f, 0f, 0f);
}
