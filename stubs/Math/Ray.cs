// Stand-in for the engine's Ray so that the game's scripts run without it.
namespace UnityEngine;

public struct Ray
{
	public Vector3 origin, direction;

	public Ray(Vector3 origin, Vector3 direction)
	{
		this.origin = origin;
		this.direction = direction.normalized;
	}

	public Vector3 GetPoint(float distance) => origin + direction * distance;
}
