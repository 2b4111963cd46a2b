// Stand-in for DOTween's Tweener so that the game's scripts run without it.
using System;
using UnityEngine;

namespace DG.Tweening;

// A tween of a Vector3 of the target (the axes in mask), or a shake of it when shake > 0.
public class Tweener : Tween
{
	readonly Func<Vector3> get;
	readonly Action<Vector3> set;
	readonly Vector3 end, mask;
	Vector3 from, to;
	Vector3[] points;
	internal float shake;
	internal int vibrato;
	internal bool fadeOut;

	internal Tweener(Transform target, Func<Vector3> get, Action<Vector3> set, Vector3 end, Vector3 mask, float duration)
	{
		this.target = target;
		this.get = get;
		this.set = set;
		this.end = end;
		this.mask = mask;
		this.duration = duration;
	}

	static Vector3 Mix(Vector3 a, Vector3 b, Vector3 m) => new Vector3(m.x != 0f ? b.x : a.x, m.y != 0f ? b.y : a.y, m.z != 0f ? b.z : a.z);

	Vector3 Goal(Vector3 basis, bool rel) => rel ? basis + end : Mix(basis, end, mask);

	internal override void Startup()
	{
		started = true;
		from = get();
		to = Goal(from, relative);
		if (shake > 0f)
		{
			int n = Math.Max(2, (int)(vibrato * duration));
			points = new Vector3[n + 1];
			for (int i = 1; i < n; i++)
			{
				Vector3 d = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)).normalized;
				points[i] = d * shake * (fadeOut ? (float)(n - i) / n : 1f);
			}
		}
	}

	internal void MakeFrom(bool isRelative)
	{
		started = true;
		to = get();
		from = Goal(to, isRelative);
		Apply(0f);
	}

	internal override void Apply(float p)
	{
		Vector3 v;
		if (points != null)
		{
			float f = p * (points.Length - 1);
			int k = Math.Min((int)f, points.Length - 2);
			v = from + Vector3.Lerp(points[k], points[k + 1], f - k);
		}
		else
		{
			v = p >= 1f ? to : from + (to - from) * Eased(p);
		}
		set(Mix(get(), v, mask));
	}
}
