// Stand-in for the engine's Rect so that the game's scripts run without it.
namespace UnityEngine;

public struct Rect
{
	public float x, y, width, height;

	public Rect(float x, float y, float width, float height)
	{
		this.x = x;
		this.y = y;
		this.width = width;
		this.height = height;
	}
}
