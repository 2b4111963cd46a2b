// Stand-in for the engine's Vector3 so that the game's scripts run without it.
using System;
using System.Globalization;

namespace UnityEngine;

public struct Vector3 : IEquatable<Vector3>
{
	public float x, y, z;

	public Vector3(float x, float y, float z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public static Vector3 zero => new Vector3(0f, 0f, 0f);
	public static Vector3 one => new Vector3(1f, 1f, 1f);
	public static Vector3 up => new Vector3(0f, 1f, 0f);
	public static Vector3 down => new Vector3(0f, -1f, 0f);
	public static Vector3 left => new Vector3(-1f, 0f, 0f);
	public static Vector3 right => new Vector3(1f, 0f, 0f);
	public static Vector3 forward => new Vector3(0f, 0f, 1f);
	public static Vector3 back => new Vector3(0f, 0f, -1f);
	public static Vector3 positiveInfinity => new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
	public static Vector3 negativeInfinity => new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);

	public float sqrMagnitude => x * x + y * y + z * z;
	public float magnitude => Mathf.Sqrt(x * x + y * y + z * z);

	public Vector3 normalized
	{
		get
		{
			float m = magnitude;
			return m > 1e-5f ? this / m : zero;
		}
	}

	public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
	public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
	public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
	public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z));
	public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z));
	public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

	public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
	{
		t = Mathf.Clamp01(t);
		return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
	}

	// Spherical interpolation of the direction, linear of the length.
	public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
	{
		t = Mathf.Clamp01(t);
		float la = a.magnitude, lb = b.magnitude;
		if (la < 1e-6f || lb < 1e-6f)
		{
			return Lerp(a, b, t);
		}
		Vector3 da = a / la, db = b / lb;
		float angle = (float)Math.Acos(Mathf.Clamp(Dot(da, db), -1f, 1f));
		if (angle < 1e-5f)
		{
			return Lerp(a, b, t);
		}
		Vector3 axis = Cross(da, db);
		if (axis.sqrMagnitude < 1e-12f)
		{
			axis = Cross(da, Mathf.Abs(da.x) < 0.9f ? right : up);
		}
		return Quaternion.AngleAxis(angle * t * Mathf.Rad2Deg, axis) * da * (la + (lb - la) * t);
	}

	// Unity's critically damped spring.
	public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
	{
		// Every argument has to be passed here, unlike Unity, where maxSpeed defaults to infinity
		// and deltaTime to Time.deltaTime.
		smoothTime = Mathf.Max(0.0001f, smoothTime);
		float omega = 2f / smoothTime;
		float k = omega * deltaTime;
		float exp = 1f / (1f + k + 0.48f * k * k + 0.235f * k * k * k);
		Vector3 change = current - target;
		Vector3 originalTo = target;
		float maxChange = maxSpeed * smoothTime;
		float sq = change.sqrMagnitude;
		if (sq > maxChange * maxChange)
		{
			change = change / Mathf.Sqrt(sq) * maxChange;
		}
		target = current - change;
		Vector3 temp = (currentVelocity + omega * change) * deltaTime;
		currentVelocity = (currentVelocity - omega * temp) * exp;
		Vector3 output = target + (change + temp) * exp;
		if (Dot(originalTo - current, output - originalTo) > 0f)
		{
			output = originalTo;
			currentVelocity = (output - originalTo) / deltaTime;
		}
		return output;
	}

	public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
	public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
	public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
	public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
	public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
	public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
	public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 9.99999944e-11f;
	public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

	public bool Equals(Vector3 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z);
	public override bool Equals(object o) => o is Vector3 v && Equals(v);
	public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
	public override string ToString() => "(" + F(x) + ", " + F(y) + ", " + F(z) + ")";

	// F2, invariant, with no "-0.00" (as the engine's runtime prints it).
	internal static string F(float f)
	{
		string s = f.ToString("F2", CultureInfo.InvariantCulture);
		return s == "-0.00" ? "0.00" : s;
	}
}
