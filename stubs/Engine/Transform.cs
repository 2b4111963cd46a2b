// Stand-in for the Unity engine (transforms) so the game's scripts run without it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
	Vector3 localPos;
	Quaternion localRot = Quaternion.identity;
	Vector3 localScl = Vector3.one;
	[NonSerialized] internal Transform parentT;
	[NonSerialized] internal List<Transform> children = new List<Transform>();

	public Vector3 localPosition { get => localPos; set => localPos = value; }
	public Quaternion localRotation { get => localRot; set => localRot = value; }
	public Vector3 localScale { get => localScl; set => localScl = value; }
	public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }

	public Vector3 position
	{
		get => parentT == null ? localPos : parentT.Point(localPos);
		set => localPos = parentT == null ? value : parentT.InversePoint(value);
	}

	public Quaternion rotation
	{
		get => parentT == null ? localRot : parentT.rotation * localRot;
		set => localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
	}

	public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

	// Keeps the world pose.
	public Transform parent { get => parentT; set => SetParent(value, true); }

	internal void SetParent(Transform p, bool keepWorld)
	{
		if (ReferenceEquals(p, parentT)) return;
		Vector3 pos = position, scale = lossyScale;
		Quaternion rot = rotation;
		parentT?.children.Remove(this);
		parentT = p;
		p?.children.Add(this);
		if (keepWorld)
		{
			position = pos;
			rotation = rot;
			localScl = p == null ? scale : Div(scale, p.lossyScale);
		}
		go.Refresh();
	}

	/// <summary>
	/// Internal in this stub; Unity exposes lossyScale publicly.
	/// </summary>
	internal Vector3 lossyScale => parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl);
	internal Vector3 Point(Vector3 p) => Up(localPos + localRot * Vector3.Scale(localScl, p), true);
	internal Vector3 InversePoint(Vector3 w) => Div(Quaternion.Inverse(localRot) * ((parentT == null ? w : parentT.InversePoint(w)) - localPos), localScl);
	internal Vector3 InverseVector(Vector3 w) => Div(Quaternion.Inverse(localRot) * (parentT == null ? w : parentT.InverseVector(w)), localScl);
	Vector3 Up(Vector3 v, bool point) => parentT == null ? v : point ? parentT.Point(v) : parentT.TransformVector(v);
	static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);

	public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
	public Vector3 TransformVector(Vector3 vector) => Up(localRot * Vector3.Scale(localScl, vector), false);
	public void Translate(Vector3 translation) => position += TransformDirection(translation);
	public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
	public void Rotate(Vector3 eulers) => localRot = localRot * Quaternion.Euler(eulers);

	// The direct children.
	public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

	// Takes the place of another Transform (AddComponent<RectTransform>).
	internal void Take(Transform o)
	{
		localPos = o.localPos;
		localRot = o.localRot;
		localScl = o.localScl;
		parentT = o.parentT;
		children = o.children;
		children.ForEach(c => c.parentT = this);
		if (parentT != null) parentT.children[parentT.children.IndexOf(o)] = this;
		o.destroyed = true;
	}
}

public sealed class RectTransform : Transform
{
}
