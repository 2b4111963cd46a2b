using UnityEngine;

/// <summary>
/// Health, sounds and identity of a player or an enemy. It hands movement and tile events on to
/// the other components of its object, and reports its death.
/// </summary>
public class Character : MonoBehaviour
{
	public enum HealthDecrementType
	{
		none = 0,
		Normal,
		enemy,
		hit,
		timeLost
	}

	public enum ModelRotation
	{
		front,
		right,
		back,
		left
	}

	public class HealthDecrementOperation
	{
		public int amount;
		public HealthDecrementType type;

		public HealthDecrementOperation(int amount, HealthDecrementType type)
		{
			this.amount = amount;
			this.type = type;
		}
	}

	public class HealthIncrementOperation
	{
	}

	public CharacterRole role;
	public string uid = string.Empty;
	public bool invulnerable = false;
	[HideInInspector] public int health = 1;
	[HideInInspector] public HealthDecrementOperation lastHealthDecrement;
	[HideInInspector] public bool isCameraTarget = false;

	[HideInInspector] public Player player;
	[HideInInspector] public Enemy enemy;
	[HideInInspector] public MovementHandler movement;

	[Header("Audio")]
	public AudioSource audioDie;
	public AudioSource audioFall;
	public AudioSource audioFly;
	public AudioSource audioAliveRandom1;
	public AudioSource audioFollowingLeader;
	public AudioSource audioLost;
	public AudioSource audioRotate;
	public AudioSource audioShoot;
	public AudioSource audioStep;

	[Header("Sounds of the audio manager")]
	public string soundFollowingLeader = string.Empty;
	public string soundLost = string.Empty;
	public string soundStep = string.Empty;

	void Awake()
	{
		player = GetComponent<Player>();
		enemy = GetComponent<Enemy>();
		movement = GetComponent<MovementHandler>();
		if (role != null)
		{
			health = role.health;
		}
	}

	public bool isAlive()
	{
		return health > 0;
	}

	public bool isPlayer()
	{
		return player != null;
	}

	public bool isEnemy()
	{
		return enemy != null;
	}

	/// <summary>
	/// Dead or invulnerable characters take no damage. Returns whether the damage was applied.
	/// </summary>
	public bool HealthDecrement(HealthDecrementOperation operation)
	{
		if (!isAlive() || invulnerable)
		{
			return false;
		}
		lastHealthDecrement = operation;
		health -= operation.amount;
		if (health <= 0)
		{
			Kill(operation);
		}
		return true;
	}

	public void HealthKill()
	{
		if (isAlive())
		{
			lastHealthDecrement = new HealthDecrementOperation(health, HealthDecrementType.none);
			Kill(lastHealthDecrement);
		}
	}

	protected void Kill(HealthDecrementOperation operation)
	{
		health = 0;
		PlayAudioDie();
		// The kill behaviours sit on child objects, so the message goes down the hierarchy.
		BroadcastMessage("OnCharacterHealthKill", operation, SendMessageOptions.DontRequireReceiver);
		GameManager.Instance.gameScenePlayLevelManager.OnCharacterHealthKill(this);
	}

	public void DestroyAfterTime(float time)
	{
		Destroy(gameObject, time);
	}

	public void SetIsCameraTarget(bool isTarget)
	{
		isCameraTarget = isTarget;
	}

	/// <summary>
	/// Turns the avatar as a move would: front 0 degrees, right 90, back 180, left -90 about y.
	/// </summary>
	public void SetModelRotation(ModelRotation rotation)
	{
		Vector3 euler = movement.avatarObject.transform.localEulerAngles;
		if (rotation == ModelRotation.front) euler.y = 0;
		if (rotation == ModelRotation.right) euler.y = 90;
		if (rotation == ModelRotation.back) euler.y = 180;
		if (rotation == ModelRotation.left) euler.y = -90;
		movement.avatarObject.transform.localEulerAngles = euler;
	}

	public void PlayAudioDie()
	{
		PlayAudio(audioDie);
	}

	public void PlayAudioFall()
	{
		PlayAudio(audioFall);
	}

	public void PlayAudioFly()
	{
		PlayAudio(audioFly);
	}

	public void PlayAudioAliveRandom1()
	{
		PlayAudio(audioAliveRandom1);
	}

	protected void PlayAudio(AudioSource audioSource)
	{
		if (audioSource != null)
		{
			audioSource.Play();
		}
	}

	// ==============================================================================
	// EVENTS FROM THE MOVEMENT HANDLER
	// ==============================================================================
	public void TriggerTileEnter(GroundTile groundTile)
	{
		SendMessage(groundTile != null ? "OnTileEnter" : "OnNullTileEnter", null, SendMessageOptions.DontRequireReceiver);
	}

	// No component of a character receives tile exits; the tile itself reports them.
	public void TriggerTileExit(GroundTile groundTile)
	{
	}

	public void TriggerMovementStarted(MovementHandler.Movement movement, Vector3 fromPosition, Vector3 toPosition, float journeyLength)
	{
		SendMessage("OnMovementStarted", toPosition, SendMessageOptions.DontRequireReceiver);
	}

	public void TriggerMovementEnded(MovementHandler.Movement movement, Vector3 position)
	{
		SendMessage("OnMovementEnded", position, SendMessageOptions.DontRequireReceiver);
	}
}
