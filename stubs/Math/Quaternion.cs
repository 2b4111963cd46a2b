// Stand-in for the engine's Quaternion so that the game's scripts run without it.
using System;

namespace UnityEngine;

public struct Quaternion : IEquatable<Quaternion>
{
	public float x, y, z, w;

	public Quaternion(float x, float y, float z, float w)
	{
		this.x = x;
		this.y = y;
		this.z = z;
		this.w = w;
	}

	public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

	public static Quaternion AngleAxis(float angle, Vector3 axis)
	{
		axis = axis.normalized;
		float h = angle * Mathf.Deg2Rad * 0.5f, s = Mathf.Sin(h);
		return new Quaternion(axis.x * s, axis.y * s, axis.z * s, Mathf.Cos(h));
	}

	// Z first, then X, then Y, as the engine does.
	public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
	public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

	// Degrees in [0, 360), angles just below 0 kept slightly negative as the engine does.
	public Vector3 eulerAngles
	{
		get
		{
			float m12 = 2f * (y * z - w * x), m02 = 2f * (x * z + w * y), m22 = 1f - 2f * (x * x + y * y);
			float ex, ey, ez;
			if (Math.Abs(m12) < 0.999999f)
			{
				ex = (float)Math.Asin(-m12);
				ey = Mathf.Atan2(m02, m22);
				ez = Mathf.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z));
			}
			else
			{
				ex = m12 < 0f ? Mathf.PI * 0.5f : -Mathf.PI * 0.5f;
				ey = Mathf.Atan2(-2f * (x * z - w * y), 1f - 2f * (y * y + z * z));
				ez = 0f;
			}
			return new Vector3(Positive(ex * Mathf.Rad2Deg), Positive(ey * Mathf.Rad2Deg), Positive(ez * Mathf.Rad2Deg));
		}
		set => this = Euler(value);
	}

	static float Positive(float a)
	{
		const float flip = -0.0001f * Mathf.Rad2Deg;
		return a < flip ? a + 360f : a > 360f + flip ? a - 360f : a;
	}

	public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
	public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

	public static Quaternion LookRotation(Vector3 forward)
	{
		Vector3 f = forward.normalized;
		if (f == Vector3.zero)
		{
			// Unity also returns identity for a zero vector but logs a message first; this stub
			// returns it silently.
			return identity;
		}
		Vector3 r = Vector3.Cross(Vector3.up, f);
		r = r.sqrMagnitude < 1e-12f ? Vector3.right : r.normalized;
		Vector3 u = Vector3.Cross(f, r);
		// rotation matrix with columns r, u, f
		float t = r.x + u.y + f.z;
		if (t > 0f)
		{
			float s = Mathf.Sqrt(t + 1f) * 2f;
			return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
		}
		if (r.x > u.y && r.x > f.z)
		{
			float s = Mathf.Sqrt(1f + r.x - u.y - f.z) * 2f;
			return new Quaternion(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
		}
		if (u.y > f.z)
		{
			float s = Mathf.Sqrt(1f + u.y - r.x - f.z) * 2f;
			return new Quaternion((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
		}
		float s2 = Mathf.Sqrt(1f + f.z - r.x - u.y) * 2f;
		return new Quaternion((f.x + r.z) / s2, (f.y + u.z) / s2, 0.25f * s2, (r.y - u.x) / s2);
	}

	public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
	{
		t = Mathf.Clamp01(t);
		float d = Dot(a, b);
		if (d < 0f)
		{
			d = -d;
			b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
		}
		float wa = 1f - t, wb = t;
		if (d < 0.9995f)
		{
			float th = (float)Math.Acos(d), s = Mathf.Sin(th);
			wa = Mathf.Sin(wa * th) / s;
			wb = Mathf.Sin(wb * th) / s;
		}
		Quaternion q = new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
		float n = Mathf.Sqrt(Dot(q, q));
		return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
	}

	public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
		a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
		a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
		a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
		a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

	public static Vector3 operator *(Quaternion q, Vector3 v)
	{
		Vector3 u = new Vector3(q.x, q.y, q.z);
		Vector3 t = 2f * Vector3.Cross(u, v);
		return v + q.w * t + Vector3.Cross(u, t);
	}

	public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 0.999999f;
	public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
	public bool Equals(Quaternion o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
	public override bool Equals(object o) => o is Quaternion q && Equals(q);
	public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
}
