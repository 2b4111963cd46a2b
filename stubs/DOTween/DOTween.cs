// Stand-in for DOTween so that the game's scripts run without it.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening;

public delegate void TweenCallback();

public enum Ease
{
	Linear,
	OutQuad,
	InCubic,
	OutCubic,
	OutExpo
}

public static class DOTween
{
	static readonly List<Tween> tweens = new List<Tween>();

	internal static T Add<T>(T t) where T : Tween
	{
		tweens.Add(t);
		return t;
	}

	// Plays the paused tweens with that id; returns how many.
	public static int Play(object id)
	{
		int n = 0;
		foreach (Tween t in tweens)
		{
			if (Equals(t.id, id) && !t.playing && !t.complete && t.target != null)
			{
				t.playing = true;
				n++;
			}
		}
		return n;
	}

	// Sends the tweens with that id back to their start and pauses them; returns how many.
	public static int Rewind(object id, bool includeDelay = true)
	{
		int n = 0;
		foreach (Tween t in tweens)
		{
			if (Equals(t.id, id) && t.target != null)
			{
				if (!t.started)
				{
					t.Startup();
				}
				t.Apply(0f);
				t.elapsed = includeDelay ? 0f : t.delay;
				t.playing = t.complete = false;
				n++;
			}
		}
		return n;
	}

	// Called by the engine loop once a frame: advances every playing tween by scaled time.
	internal static void Tick()
	{
		foreach (Tween t in tweens.ToArray())
		{
			if (t.target == null)
			{
				tweens.Remove(t);
				continue;
			}
			if (!t.playing || t.complete)
			{
				continue;
			}
			t.elapsed += Time.deltaTime;
			if (t.elapsed < t.delay)
			{
				continue;
			}
			if (!t.started)
			{
				t.Startup();
			}
			float p = t.duration > 0f ? Mathf.Clamp01((t.elapsed - t.delay) / t.duration) : 1f;
			t.Apply(p);
			if (p >= 1f)
			{
				// Tweens with an id stay, to be rewound and played again.
				t.complete = true;
				if (t.id == null)
				{
					tweens.Remove(t);
				}
				t.onComplete?.Invoke();
			}
		}
	}

	internal static void Clear() => tweens.Clear();
}
