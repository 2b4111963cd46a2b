// Stand-in for the engine's Random so that the game's scripts run without it.
namespace UnityEngine;

public static class Random
{
	static System.Random rng = new System.Random();

	// The host's reset makes each run repeat the same draws.
	internal static void Seed() => rng = new System.Random(0);

	// Max included.
	public static float Range(float min, float max) => min + (max - min) * (rng.Next(0x1000001) / (float)0x1000000);

	// Max excluded.
	public static int Range(int min, int max) => min < max ? rng.Next(min, max) : min;
}
