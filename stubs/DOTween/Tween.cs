// Stand-in for DOTween's Tween so that the game's scripts run without it.
using UnityEngine;

namespace DG.Tweening;

public abstract class Tween
{
	internal object id;
	internal Transform target;
	internal float duration, delay, elapsed;
	internal Ease ease = Ease.OutQuad;
	internal TweenCallback onComplete;
	internal bool playing = true, started, complete, relative;

	internal abstract void Startup();

	// Sets the target at raw progress p in [0, 1].
	internal abstract void Apply(float p);

	internal float Eased(float p) => ease switch
	{
		Ease.Linear => p,
		Ease.InCubic => p * p * p,
		Ease.OutCubic => (p - 1f) * (p - 1f) * (p - 1f) + 1f,
		Ease.OutExpo => p >= 1f ? 1f : 1f - (float)System.Math.Pow(2, -10 * p),
		_ => -p * (p - 2f)
	};
}
