// Stand-in for the engine's Vector2 so that the game's scripts run without it.
namespace UnityEngine;

public struct Vector2
{
	public float x, y;

	public Vector2(float x, float y)
	{
		this.x = x;
		this.y = y;
	}

	public static Vector2 zero => new Vector2(0f, 0f);
	public static Vector2 one => new Vector2(1f, 1f);
	public float magnitude => Mathf.Sqrt(x * x + y * y);

	public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
	public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
	public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
	public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);

	public override string ToString() => "(" + Vector3.F(x) + ", " + Vector3.F(y) + ")";
}
