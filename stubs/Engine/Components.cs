// Stand-in for the Unity engine (rendering, physics, animation and audio holders) so the game's scripts run without it.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class Renderer : Component
{
	Material mat;
	[NonSerialized] bool own;

	public bool enabled { get; set; } = true;

	// Each renderer gets its own copy, as the engine does.
	public Material material
	{
		get
		{
			if (!own) mat = mat == null ? new Material() : new Material(mat);
			own = true;
			return mat;
		}
		set
		{
			mat = value;
			own = true;
		}
	}
}

public class MeshRenderer : Renderer
{
}

public class SpriteRenderer : Renderer
{
	public Sprite sprite { get; set; }
}

public class Material : Object
{
	readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

	internal Material() => color = Color.white;

	public Material(Material source)
	{
		name = source.name;
		foreach (var c in source.colors) colors[c.Key] = c.Value;
	}

	public Color color { get => GetColor("_Color"); set => colors["_Color"] = value; }
	public void SetColor(string name, Color value) => colors[name] = value;
	public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : default;
}

public sealed class Mesh : Object
{
}

public class MeshFilter : Component
{
	public Mesh mesh { get; set; }
}

public class Texture : Object
{
	public int width { get; set; }
	public int height { get; set; }
}

public sealed class Texture2D : Texture
{
	public Texture2D(int width, int height)
	{
		this.width = width;
		this.height = height;
	}
}

public sealed class Sprite : Object
{
	public Texture2D texture { get; private set; }

	/// <summary>
	/// In this stub, rect and pivot are ignored and only the texture is kept, unlike Unity, where
	/// they set the part of the texture the sprite shows and its pivot.
	/// </summary>
	public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
}

public class Light : Behaviour
{
}

public class AudioListener : Behaviour
{
}

public class AudioSource : Behaviour
{
	[field: NonSerialized] public bool isPlaying { get; private set; }

	/// <summary>
	/// In this stub, isPlaying stays true until Stop, since no clip is played, unlike Unity, where
	/// it turns false once a non-looping clip ends.
	/// </summary>
	public void Play() => isPlaying = true;
	public void Stop() => isPlaying = false;
}

// Orthographic, looking along its forward, over EngineHost.screenSize.
public class Camera : Behaviour
{
	public float orthographicSize { get; set; } = 5f;

	public static Camera main
	{
		get
		{
			foreach (var go in EngineHost.objects)
			{
				var cam = go.activeInHierarchy && go.tag == "MainCamera" ? go.GetComponent<Camera>() : null;
				if (cam != null && cam.enabled) return cam;
			}
			return null;
		}
	}

	Vector3 Offset(Vector3 p)
	{
		var s = EngineHost.screenSize;
		return new Vector3((p.x / s.x * 2f - 1f) * orthographicSize * s.x / s.y, (p.y / s.y * 2f - 1f) * orthographicSize, p.z);
	}

	public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position + transform.rotation * Offset(position);

	/// <summary>
	/// In this stub, the ray starts on the camera's own plane, unlike Unity, where it starts on the
	/// camera's near clip plane.
	/// </summary>
	public Ray ScreenPointToRay(Vector3 pos)
	{
		var o = Offset(pos);
		o.z = 0f;
		return new Ray(transform.position + transform.rotation * o, transform.rotation * Vector3.forward);
	}
}

public class Collider : Component
{
	public bool enabled { get; set; } = true;
}

// A box of center and size in local space.
public class BoxCollider : Collider
{
	public Vector3 center { get; set; }
	public Vector3 size { get; set; } = Vector3.one;
}

public class Rigidbody : Component
{
	public float mass { get; set; } = 1f;
	public float drag { get; set; }
	public float angularDrag { get; set; } = 0.05f;
	public Vector3 velocity { get; set; }
	public Vector3 angularVelocity { get; set; }
	public bool isKinematic { get; set; }
	public bool useGravity { get; set; } = true;
	public bool detectCollisions { get; set; } = true;
	public CollisionDetectionMode collisionDetectionMode { get; set; }

	// Nothing is simulated; a force only changes the velocity it would give in one step.
	public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForceAtPosition(force, Vector3.zero, mode);

	/// <summary>
	/// In this stub, position is ignored, so no torque is added, unlike Unity.
	/// ForceMode.Acceleration falls to the last branch and is divided by mass like Force, while
	/// Unity's Acceleration ignores mass.
	/// </summary>
	public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
	{
		if (!isKinematic) velocity += mode == ForceMode.VelocityChange ? force : mode == ForceMode.Impulse ? force / mass : force * (Time.fixedDeltaTime / mass);
	}
}

public enum ForceMode
{
	Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5
}

public enum CollisionDetectionMode
{
	Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative
}

// What a host sends with OnCollisionEnter: the other object.
public class Collision
{
	public Collision(GameObject other) => gameObject = other;
	public GameObject gameObject { get; }
}

public struct RaycastHit
{
	public Transform transform { get; internal set; }
}

public static class Physics
{
	internal static readonly List<(Collider, Collider)> ignored = new List<(Collider, Collider)>();

	public static void IgnoreCollision(Collider collider1, Collider collider2) => ignored.Add((collider1, collider2));

	// The nearest box of an active, enabled BoxCollider (not on the Ignore Raycast layer) the ray enters.
	public static bool Raycast(Ray ray, out RaycastHit hitInfo)
	{
		hitInfo = default;
		float best = float.PositiveInfinity;
		foreach (var go in EngineHost.objects)
		{
			if (!go.activeInHierarchy || go.layer == 2) continue;
			foreach (var c in go.components)
			{
				if (!(c is BoxCollider box) || !box.enabled || box.destroyed) continue;
				var t = box.transform;
				Vector3 o = t.InversePoint(ray.origin) - box.center, d = t.InverseVector(ray.direction), h = box.size * 0.5f;
				float near = float.NegativeInfinity, far = float.PositiveInfinity;
				for (int i = 0; i < 3; i++)
				{
					float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z, hi = Math.Abs(i == 0 ? h.x : i == 1 ? h.y : h.z);
					if (Math.Abs(di) < 1e-9f)
					{
						if (oi < -hi || oi > hi) far = float.NegativeInfinity;
						continue;
					}
					float a = (-hi - oi) / di, b = (hi - oi) / di;
					near = Math.Max(near, Math.Min(a, b));
					far = Math.Min(far, Math.Max(a, b));
				}
				if (near > far || near < 0f) continue;
				float dist = Vector3.Distance(t.Point(o + d * near + box.center), ray.origin);
				if (dist >= best) continue;
				best = dist;
				hitInfo = new RaycastHit { transform = t };
			}
		}
		return best < float.PositiveInfinity;
	}
}

// Records what is set on it so a host can read it.
public class Animator : Behaviour
{
	public List<string> parameterNames = new List<string>();
	public readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
	public readonly Dictionary<string, int> ints = new Dictionary<string, int>();
	public readonly List<string> triggers = new List<string>();
	[NonSerialized] public string state;

	public bool isInitialized => true;
	public AnimatorControllerParameter[] parameters => parameterNames.ConvertAll(n => new AnimatorControllerParameter { name = n }).ToArray();

	public void SetBool(string name, bool value) => bools[name] = value;
	public void SetInteger(string name, int value) => ints[name] = value;
	public void SetTrigger(string name) => triggers.Add(name);
	public void Play(string stateName) => state = stateName;
	public void CrossFade(string stateName, float normalizedTransitionDuration) => state = stateName;
}

public class AnimatorControllerParameter
{
	public string name { get; set; }
}

// Linear between keys, clamped outside them.
[Serializable]
public class AnimationCurve
{
	float[] times = new float[0], values = new float[0];

	public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve { times = new[] { timeStart, timeEnd }, values = new[] { valueStart, valueEnd } };

	public float Evaluate(float time)
	{
		if (times.Length == 0) return 0f;
		if (time <= times[0]) return values[0];
		for (int i = 1; i < times.Length; i++)
			if (time < times[i]) return values[i - 1] + (values[i] - values[i - 1]) * (time - times[i - 1]) / (times[i] - times[i - 1]);
		return values[values.Length - 1];
	}
}
