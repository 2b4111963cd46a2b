/*
 * Tracks each player's state machine (Status) and links players into a single leader-to-follower
 * chain, with each side holding a reference to the other. Awake fetches sibling components and
 * spawns the colliders and status prefab; Start caches the level's player list and status
 * animators; OnEnable starts three staggered repeating checks. The checks keep a follower within
 * range of the queue, let waiting players join a nearby queue, and reconcile status with health
 * and links. Followers auto-move toward the back of the player ahead, and every status change
 * drives animators, spotlights and sounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[SelectionBase]
[RequireComponent(typeof(Character))]
public class Player : MonoBehaviour
{
	// ========================================================
	// Public members

	[System.Serializable]
	public class PlayerResetStatusTimes
	{
		/// <summary>
		/// Seconds spent in the lost, confuse and paused-after-collision states; the confuse and
		/// collision waits also add a random extra of up to one tenth of the value.
		/// </summary>
		public float lostLeader = 2.0f;
		public float confuseBecauseUnreachable = 3.0f;
		public float collisionWithLeader = 1.5f;
	}

	/// <summary>
	/// The enum values are cast to int and written to the "newStatus" animator parameter, so
	/// reordering or renumbering them changes what the animators receive.
	/// </summary>
	public enum Status
	{
		any = 0,
		dead,
		leader,
		guarding,
		waiting,
		followingLeader,
		lost,
		confuse,
		auto = 98,
		none = 99
	}

	[HideInInspector] public Status prevStatus = Status.none;
	private Status _status = Status.none;
	public Status status {
		get { return _status; }
		// The change hook fires only on a real change, and prevStatus is updated before
		// OnStatusChange runs.
		set {
			if (value != _status)
			{
				prevStatus = _status;
				_status = value;
				OnStatusChange(prevStatus, _status);
			}
		}
	}

	/// <summary>
	/// Joining uses these tighter limits and staying connected uses the looser ones below, so a
	/// follower does not flicker between joined and lost near the edge. SetPropertiesFromRole
	/// overwrites all four values.
	/// </summary>
	[HideInInspector] public float maxDistanceToFollow = 30f;       // this will connect
	[HideInInspector] public float maxHeightToFollow = 5f;          // this will connect

	[HideInInspector] public float maxDistanceToLooseLeader = 50f;  // we need to be near enough to not lose our leader
	[HideInInspector] public float maxHeightToLooseLeader = 15f;    // we need to be near enough to not lose our leader

	[HideInInspector] public float stealthModeFactor = 1f;

	/// <summary>
	/// The two links are kept consistent by SetLeader and SetFollower, which update the partner's
	/// matching field.
	/// </summary>
	[HideInInspector] protected Player leader = null;
	[HideInInspector] protected Player follower = null;
	public bool debug = false;
	public bool debugQueue = false;
	public bool debugShowStatusGizmo = false;

	[HideInInspector] public Character.HealthDecrementType damageType;  // This is the damage type that the player will inflict when he touch someone
	[HideInInspector] public int damageAmount;      // This is the damage amount that the player will inflict when he touch someone
	[HideInInspector] public bool canBreakBoxes;

	/// <summary>
	/// Enemies currently targeting this player; FollowMe sends each of them after this player
	/// whenever its movement ends.
	/// </summary>
	protected List<Enemy> focusedByEnemies = new List<Enemy>();

	protected bool shouldTriggerFollowTheLeader = false;
	/// <summary>
	/// Set by the leader when its direct follower bumps into it; while true, FollowMe is skipped at
	/// the end of a move and FollowTheLeader starts nothing.
	/// </summary>
	[HideInInspector] public bool followMePaused = false;

	[HideInInspector] public MovementHandler myMovementScript;
	[HideInInspector] public Character myCharacter;

	[Header("Required configuration")]
	public GameObject prefabMovementColliders = null;
	public GameObject prefabPlayerStatus = null;
	public GameObject playerStatusPlaceholder = null;
	public GameObject spotlightLeader = null;
	public GameObject spotlightFollower = null;
	[HideInInspector] public Animator statusIconsAnimator;
	[HideInInspector] public Animator statusControlMarkerAnimator;
	[Header("----------------------------")]
	public PlayerResetStatusTimes resetStatusTimes;
	private Player[] allPlayers;

	public UnityEvent OnConnectToLeaderEvents = new UnityEvent();
	public UnityEvent OnDisconnectFromLeaderEvents = new UnityEvent();
	public UnityEvent OnDieEvents = new UnityEvent();

	/// <summary>
	/// Replaces any previous collider set: destroys it, resets the handler's collision state,
	/// instantiates the prefab as a child at the current pose, and points every MovementCollider in
	/// it at this player's movement handler.
	/// </summary>
	public void InitializeMovementColliders()
	{
		Destroy(movementColliders);
		myMovementScript.ResetCollisions();
		movementColliders = GameObject.Instantiate(prefabMovementColliders, transform.position, transform.rotation, transform);

		MovementCollider[] simpleColliders = movementColliders.GetComponentsInChildren<MovementCollider>();
		foreach (MovementCollider simpleCollider in simpleColliders)
		{
			simpleCollider.movementScript = myMovementScript;
		}
	}

	private GameObject movementColliders;

	// ========================================================
	// Server-side validation callbacks

	public bool SetUserMove(bool canUserMove) {
		if (canUserMove) {
			if (status == Status.waiting || status == Status.none) {
				// Make me leader
				status = Status.leader;
				myMovementScript.canUserMove = true;
				return true;
			}
			else if (status == Status.followingLeader) {
				// Put me as leader over my own leader
				Player leaderFirstLeader = getFirstLeader();
				leaderFirstLeader.myMovementScript.canUserMove = false;
				leaderFirstLeader.myMovementScript.canAutoMove = true;
				// Change the leader of those players so that the new leaders is the current player
				SetLeader(null);
				status = Status.leader;
				leaderFirstLeader.SetLeader(this);
				// Then modify the current player state to have him as leader (this will adapt the player current state)
				myMovementScript.canAutoMove = false;
				myMovementScript.canUserMove = true;
				return true;
			}
		}
		else {
			if (status == Status.leader) {
				// Dismiss players
				DismissPlayersQueue();
				myMovementScript.canUserMove = false;
				// Make me waiting status
				status = Status.waiting;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Runs before Start; the collider and status prefabs are only instantiated in play mode.
	/// </summary>
	private void Awake()
	{
		myMovementScript = GetComponent<MovementHandler>();
		myCharacter = GetComponent<Character>();

		if (Application.isPlaying)
		{
			InitializeMovementColliders();
			// -------------------------------------
			GameObject playerStatusGO = GameObject.Instantiate(prefabPlayerStatus, playerStatusPlaceholder.transform.position, playerStatusPlaceholder.transform.rotation, playerStatusPlaceholder.transform);
			// The first Animator inside the status prefab is used for the icons; Start skips it
			// when collecting the other status animators.
			statusIconsAnimator = playerStatusGO.GetComponentInChildren<Animator>();
		}

		if (myCharacter.role != null)
		{
			SetPropertiesFromRole(myCharacter.role);
		}

		// Every player starts with the follower spotlight on; OnStatusChange swaps them when the
		// player becomes leader.
		if (spotlightLeader != null)
		{
			spotlightLeader.SetActive(false);
		}
		if (spotlightFollower != null)
		{
			spotlightFollower.SetActive(true);
		}
	}

	/// <summary>
	/// Copies range, damage and stealth settings from a role. canBreakBoxes is only taken from the
	/// player's own role, so a follower that adopts its first leader's role keeps its own
	/// box-breaking ability.
	/// </summary>
	public void SetPropertiesFromRole(CharacterRole role)
	{
		maxDistanceToFollow = role.maxDistanceToFollow;
		maxHeightToFollow = role.maxHeightToFollow;
		maxDistanceToLooseLeader = role.maxDistanceToLooseLeader;
		maxHeightToLooseLeader = role.maxHeightToLooseLeader;
		damageAmount = role.damageAmount;
		damageType = role.damageType;
		stealthModeFactor = role.stealthModeFactor;
		if (role == myCharacter.role)
		{
			canBreakBoxes = role.canBreakBoxes;
		}
		if (debug)
		{
			Debug.Log("Player: " + myCharacter.role.uid + " Setting properties from role " + role.uid);
		}
	}

	/// <summary>
	/// allPlayers is cached here and scanned by CheckForLeaderConnection; links are cleared and
	/// both movement modes disabled until status logic grants them.
	/// </summary>
	void Start() {

		allPlayers = GameManager.Instance.gameScenePlayLevelManager.allPlayers;

		// GetComponentsInChildren include also inactive objects
		Animator[] animators = GetComponentsInChildren<Animator>(true);

		// Only animators that are initialized, active themselves and expose a "newStatus"
		// parameter are kept for status updates.
		foreach (Animator stateAnimator in animators)
		{
			if (stateAnimator == statusIconsAnimator) continue;

			if (stateAnimator != null && stateAnimator.isInitialized && stateAnimator.gameObject.activeSelf)
			{
				foreach (AnimatorControllerParameter parameter in stateAnimator.parameters)
				{
					if (parameter.name == "newStatus")
					{
						statusAnimators.Add(stateAnimator);
						break;
					}
				}
			}
		}

		leader = null;
		follower = null;

		myMovementScript.canAutoMove = false;
		myMovementScript.canUserMove = false;
    }

    /// <summary>
    /// Fields are reset directly, so no disconnect callbacks, UnityEvents or status animations run.
    /// CancelInvoke stops the repeating checks and any pending FollowTheLeader invoke.
    /// </summary>
    void OnDisable()
    {
		if (GameManager.hasInstance() 
			&& GameManager.Instance.gameScenePlayLevelManager != null 
			&& GameManager.Instance.gameScenePlayLevelManager.activePlayer == this)
		{
			GameManager.Instance.gameScenePlayLevelManager.DisableActivePlayer();
		}
		leader = null;
		follower = null;
		_status = Status.none;
        CancelInvoke();
    }

    void OnEnable()
    {
        // Random initial delays spread the checks of different players over different frames; each
        // then repeats every 0.5 seconds.
        InvokeRepeating("CheckLeaderConnection", UnityEngine.Random.Range(0.0f, 0.5f), CheckLeaderConnectionTimerSeconds);
        InvokeRepeating("CheckForLeaderConnection", UnityEngine.Random.Range(0.2f, 0.8f), CheckForLeaderConnectionTimerSeconds);
        InvokeRepeating("CheckPlayerStatus", UnityEngine.Random.Range(0.0f, 0.5f), checkPlayerStatusTimerSeconds);
    }

	[UnityEngine.Range(0,100)] public int randomModelRotationProbabilityPercent = 0; // Define the potential rotation changes for every time FixedUpdate is called
	[Header("Random MODEL rotation (if not leader)")]
	float randomModelRotationTime = Mathf.NegativeInfinity;
	public float randomModelRotationTimerSeconds = 1f;
	public float randomModelRotationSpeed = 10f;
	protected Quaternion? randomModelRotationDestination;

	/// <summary>
	/// Picks a new target only for an idle waiting or following player: a 90 degree turn left or
	/// right relative to the avatar's current local rotation.
	/// </summary>
	private void ApplyRandomModelRotation()
	{
		if (myCharacter == null || !myCharacter.isAlive()) return;

		if (status == Status.waiting || status == Status.followingLeader)
		{
			// Random.Range with integers excludes the upper bound, so the roll is 1 to 99: 0
			// percent never turns and 100 percent always does.
			if (!myMovementScript.isMoving && UnityEngine.Random.Range(1, 100) <= randomModelRotationProbabilityPercent)
			{
				bool isLeft = UnityEngine.Random.Range(0, 2) == 0;
				float angle = isLeft ? 90 : -90;

				randomModelRotationDestination = myMovementScript.avatarObject.transform.localRotation * Quaternion.Euler(0, angle, 0);
				if (myCharacter.audioRotate != null) myCharacter.audioRotate.Play();
			}
		}
	}

	/// <summary>
	/// Each fixed step moves a fraction of the remaining angle; with fixedDeltaTime 0.02 and speed
	/// 10 that fraction is 0.2. The target is dropped as soon as the player moves or its movement
	/// is locked.
	/// </summary>
	private void UpdateRandomModelRotation()
	{
		if (myCharacter == null || !myCharacter.isAlive()) return;

		if (status == Status.waiting || status == Status.followingLeader)
		{
			if (myMovementScript.isMoving || myMovementScript.IsMovementLockedTemporarily())
			{
				randomModelRotationDestination = null;
			}
			if (randomModelRotationDestination != null)
			{
				myMovementScript.avatarObject.transform.localRotation = Quaternion.Slerp(myMovementScript.avatarObject.transform.localRotation, randomModelRotationDestination.GetValueOrDefault(), Time.fixedDeltaTime * randomModelRotationSpeed);
				// The target counts as reached when the formatted Euler angle strings match, which
				// makes the comparison depend on the rounding of that format.
				if (myMovementScript.avatarObject.transform.rotation.eulerAngles.ToString() == randomModelRotationDestination.GetValueOrDefault().eulerAngles.ToString())
				{
					randomModelRotationDestination = null;
				}
			}
		}
	}

	public void FixedUpdate()
	{
		UpdateRandomModelRotation();
		
		if (randomModelRotationTime == Mathf.NegativeInfinity) randomModelRotationTime = Time.time + UnityEngine.Random.Range(0.3f, 1.0f); 
		// Fires once the scheduled time is more than randomModelRotationTimerSeconds in the past.
		// With a timer of 1 and a first schedule of now plus 0.5, the first attempt comes about
		// 1.5 seconds in, then roughly every second.
		if (randomModelRotationTime < (Time.time - randomModelRotationTimerSeconds))
		{
			randomModelRotationTime = Time.time;
			ApplyRandomModelRotation();
		}
	}

	void Update()
	{
	}

	public void ReceiveTriggerEnter(Collider other) {}
	/// <summary>
	/// Lets child collider objects pass collisions through to this component's handler.
	/// </summary>
	public void ReceiveCollisionEnter(Collision other)
	{
		OnCollisionEnter(other);
	}
	void OnCollisionEnter(Collision other)
	{
	}

	/// <summary>
	/// Applies a timeLost decrement of 9999999 and returns whatever Character.HealthDecrement
	/// reports.
	/// </summary>
	public bool HealthDecrementByLostTime()
	{
		int lostTimeDamageAmount = 9999999;
		Character.HealthDecrementType lostTimeDamageType = Character.HealthDecrementType.timeLost;
		return myCharacter.HealthDecrement(new Character.HealthDecrementOperation(lostTimeDamageAmount, lostTimeDamageType));
	}

	public bool HealthDecrement(int amount, Character.HealthDecrementType operationType, Enemy enemyWhoCausedIt)
	{
		// Only the amount and type reach the character; the enemy argument is not passed on.
		return myCharacter.HealthDecrement(new Character.HealthDecrementOperation(amount, operationType));
	}

	public bool HealthDecrement(int amount, Character.HealthDecrementType operationType, TileEvent tileEventWhoCausedIt)
	{
		// As with the enemy overload, the tile event argument is not passed on.
		return myCharacter.HealthDecrement(new Character.HealthDecrementOperation(amount, operationType));
	}

	// ========================================================
	// Player Enemy Focus

	public void AddEnemyFocus(Enemy enemy)
	{
		// The Contains check keeps each enemy in the list at most once.
		if (!focusedByEnemies.Contains(enemy))
		{
			focusedByEnemies.Add(enemy);
		}
	}

	public void RemoveEnemyFocus(Enemy enemy)
	{
		if (focusedByEnemies.Contains(enemy))
		{
			focusedByEnemies.Remove(enemy);
		}
	}

	public List<Enemy> FocusedByEnemies()
	{
		// Returns the live list rather than a copy, so callers that change it change this player's
		// state.
		return focusedByEnemies;
	}

	// ========================================================
	// Player Leader Follower AI

	public void SetFollower(Player follower)
	{
		SetFollower(follower, true);
	}

	/// <summary>
	/// Replacing a follower clears the field before calling oldFollower.SetLeader(null). That call
	/// reaches back into SetFollower(null), which then finds the field already null and stops, so
	/// the recursion ends.
	/// </summary>
	public void SetFollower(Player follower, bool checkPlayerStatus)
	{
		if (this.follower != null && this.follower != follower)
		{
			Player oldFollower = this.follower;
			this.follower = null;
			OnDisconnectFromFollower(oldFollower);
			oldFollower.SetLeader(null);
		}

		this.follower = follower;
		if (this.follower != null)
		{
			// The new follower's range check can drop the link at once, so the connect hook runs
			// only if the follower still has a leader. When reached from SetLeader, the follower's
			// status is not yet followingLeader, so the check does nothing.
			this.follower.CheckLeaderConnection();
			if (this.follower.leader != null)
			{
				OnConnectToFollower(follower);
			}
		}

		if (checkPlayerStatus)
		{
			CheckPlayerStatus();
			if (this.follower != null) follower.CheckPlayerStatus();
		}
	}

	public bool checkForLeaders = true;
	public bool followLeaders = true;
	protected float CheckLeaderConnectionTimerSeconds = 0.5f;
	protected float CheckForLeaderConnectionTimerSeconds = 0.5f;
	protected float checkPlayerStatusTimerSeconds = 0.5f;
	protected float checkQueueOrderTimerSeconds = 0.5f;

	public void SetLeader(Player leader)
	{
		SetLeader(leader, true);
	}

	/// <summary>
	/// Mirror of SetFollower: the old link is cleared first so the partner's SetFollower(null) does
	/// not call back into this method.
	/// </summary>
	public void SetLeader(Player leader, bool checkPlayerStatus)
	{
		if (this.leader != null && this.leader != leader)
		{
			Player oldLeader = this.leader;
			this.leader = null;
			OnDisconnectFromLeader(oldLeader);
			oldLeader.SetFollower(null);
		}

		this.leader = leader;
		if (this.leader != null)
		{
			this.leader.SetFollower(this);
			// The range check runs right after linking and may unlink again (leaving status lost),
			// so the connect hook is guarded by a second null test.
			status = Status.followingLeader;
			myMovementScript.canAutoMove = true;

			CheckLeaderConnection();
			if (this.leader != null)
			{
				OnConnectToLeader(this.leader);
			}
		}

		if (checkPlayerStatus)
		{
			CheckPlayerStatus();
			if (follower != null) follower.CheckPlayerStatus();
		}

		if (this.leader != null)
		{
			// The whole queue uses the first leader's role for ranges, damage and movement; a
			// detached player returns to its own role.
			Player firstLeader = getFirstLeader();
			SetPropertiesFromRole(firstLeader.myCharacter.role);
			myMovementScript.SetPropertiesFromRole(firstLeader.myCharacter.role);
		}
		else
		{
			SetPropertiesFromRole(myCharacter.role);
			myMovementScript.SetPropertiesFromRole(myCharacter.role);
		}
	}

	public Player GetLeader()
	{
		return leader;
	}

	public Player GetFollower()
	{
		return follower;
	}

	/// <summary>
	/// Walks up recursively; Unity's object-to-bool conversion also treats a destroyed leader as
	/// absent.
	/// </summary>
	public Player getFirstLeader()
	{
		if (leader)
		{
			return leader.getFirstLeader();
		}
		return this;
	}

	public Player getLastFollower()
	{
		if (follower)
		{
			return follower.getLastFollower();
		}
		return this;
	}

	public bool isFirstLeader()
	{
		return getFirstLeader() == this;
	}

	public bool isLastFollower()
	{
		return getLastFollower() == this;
	}

	public void OnConnectToFollower(Player follower)
	{
		if (follower == null) return;
		if (debug) Debug.Log("Player " + gameObject.name + ": OnConnectToFollower " + follower.gameObject.name);
	}

	public void OnDisconnectFromFollower(Player follower)
	{
		if (follower == null) return;
		if (debug) Debug.Log("Player " + gameObject.name + ": OnDisconnectFromFollower " + follower.gameObject.name);
	}

	/// <summary>
	/// FollowTheLeader runs 0.5 seconds later through Invoke; CancelInvoke in OnDisable drops it if
	/// the player is disabled first.
	/// </summary>
	public void OnConnectToLeader(Player leader)
	{
		if (leader == null) return;
		if (debug) Debug.Log("Player " + gameObject.name + ": OnConnectToLeader " + leader.gameObject.name);
		OnConnectToLeaderEvents.Invoke();
		Invoke("FollowTheLeader", 0.5f);
	}

	public void OnDisconnectFromLeader(Player leader)
	{
		if (leader == null) return;
		if (debug) Debug.Log("Player " + gameObject.name + ": OnDisconnectFromLeader " + leader.gameObject.name);
		// Clearing the auto-move stops the player from walking on toward the leader it just left.
		if (myMovementScript.GetAutoMoveTowards() != null)
		{
			myMovementScript.SetAutoMoveTowards(null);
		}
		OnDisconnectFromLeaderEvents.Invoke();
	}

	protected List<Animator> statusAnimators = new List<Animator>();
	protected Coroutine lastStatusCoroutine = null;

	public void OnStatusChange(Status oldStatus, Status status)
	{
		// Coroutines cannot start on an inactive object, so status effects are skipped while
		// disabled.
		if (!isActiveAndEnabled) return;

		StopCoroutine("OnStatusChangeCoroutine");
		if (lastStatusCoroutine != null)
		{
			StopCoroutine(lastStatusCoroutine);
		}
		// The random delay is used only for the first status after none, so players that appear
		// together do not animate in lockstep.
		if (oldStatus == Status.none)
		{
			lastStatusCoroutine = StartCoroutine(OnStatusChangeCoroutine(oldStatus, status, true));
		}
		else
		{
			lastStatusCoroutine = StartCoroutine(OnStatusChangeCoroutine(oldStatus, status, false));
		}

		// Any status other than leader or dead shows the follower spotlight; dead leaves both
		// spotlights as they were.
		if (status == Status.leader)
		{
			myMovementScript.avatarObject.BroadcastMessage("OnPlayerLeader", null, SendMessageOptions.DontRequireReceiver);
			if (spotlightLeader != null) spotlightLeader.SetActive(true);
			if (spotlightFollower != null) spotlightFollower.SetActive(false);
		}
		else if (status != Status.dead)
		{
			if (spotlightLeader != null) spotlightLeader.SetActive(false);
			if (spotlightFollower != null) spotlightFollower.SetActive(true);
		}

		if (status == Status.followingLeader)
		{
			if (myCharacter.audioFollowingLeader != null)
				myCharacter.audioFollowingLeader.Play();
			GameManager.Instance.audioManager.PlaySound(myCharacter.soundFollowingLeader);
		}
		if (status == Status.lost)
		{
			if (myCharacter.audioLost != null)
				myCharacter.audioLost.Play();
			GameManager.Instance.audioManager.PlaySound(myCharacter.soundLost);
		}
	}

	/// <summary>
	/// The icon animator updates at once, without the switchStatus trigger for a first status; the
	/// other animators update after the optional delay.
	/// </summary>
	public IEnumerator OnStatusChangeCoroutine(Status oldStatus, Status status, bool addRandomWait)
	{
		if (debug) Debug.Log("Player " + gameObject.name + ": status changed from " + oldStatus + " to >> " + status);

		if (statusIconsAnimator != null)
		{
			statusIconsAnimator.SetInteger("newStatus", (int)status);
			statusIconsAnimator.SetBool("isMoving", myMovementScript.isMoving);
			if (oldStatus != Status.none)
			{
				statusIconsAnimator.SetTrigger("switchStatus");
			}
		}

		if (statusAnimators.Count > 0)
		{
			if (addRandomWait)
			{
				// The caller function is waiting for the past state to finish and it has a tollerance
				// So, we will add a wait here to make the animations to be more fluid
				yield return new WaitForSeconds(UnityEngine.Random.Range(0.0f, 1.0f));
			}
			foreach (Animator stateAnimator in statusAnimators)
			{
				stateAnimator.SetInteger("newStatus", (int)status);
				stateAnimator.SetBool("isMoving", myMovementScript.isMoving);
			}
		}
	}

	/// <summary>
	/// Mirrors ground contact into the control marker animator's "grounded" flag.
	/// </summary>
	public void OnNullTileEnter()
	{
		if (statusControlMarkerAnimator != null && statusControlMarkerAnimator.isActiveAndEnabled)
		{
			statusControlMarkerAnimator.SetBool("grounded", false);
		}
	}

	public void OnTileEnter()
	{
		if (statusControlMarkerAnimator != null && statusControlMarkerAnimator.isActiveAndEnabled)
		{
			statusControlMarkerAnimator.SetBool("grounded", true);
		}
	}

	/// <summary>
	/// Runs every 0.5 seconds and after link changes to bring status in line with health and links.
	/// Waiting, lost and confuse are left alone here; timers and the leader search change those.
	/// </summary>
	public void CheckPlayerStatus()
	{
		if (!myCharacter.isAlive())
		{
			if (status != Status.dead)
			{
				// Passing false unlinks both neighbours without nested status checks re-entering
				// this method.
				SetFollower(null, false);
				SetLeader(null, false);
				status = Status.dead;
			}
		}
		else if (status == Status.dead || status == Status.none)
		{
			SetFollower(null, false);
			SetLeader(null, false);
			// A revived or fresh player becomes leader only if it already has user control.
			if (myMovementScript.canUserMove)
			{
				status = Status.leader;
			}
			else
			{
				status = Status.waiting;
			}
		}
		else if (status == Status.leader)
		{
			if (leader != null) status = Status.followingLeader;
		}
		else if (status == Status.followingLeader)
		{
			if (leader == null) status = Status.waiting;
		}
	}

	// Public
	public void DismissPlayersQueue()
	{
		// The list includes the head itself. Each SetLeader(null) detaches a member from the one
		// ahead and runs CheckPlayerStatus, so every follower drops to waiting.
		List<Player> players = GetPlayersQueue();
		foreach (Player queuePlayer in players) {
			queuePlayer.SetLeader(null);
		}
	}

	/// <summary>
	/// Starts at the head and walks follower links, so the order is head first and tail last.
	/// </summary>
	public List<Player> GetPlayersQueue()
	{
		Player firstLeader = getFirstLeader();
		List<Player> players = new List<Player>();
		players.Add(firstLeader);
		Player follower = firstLeader.follower;
		while (follower != null)
		{
			players.Add(follower);
			follower = follower.follower;
		}
		return players;
	}

	// Return true if one player is still moving
	public bool IsPlayersQueueMoving()
	{
		List<Player> playersQueue = GetPlayersQueue();
		foreach (Player player in playersQueue)
		{
			if (player.myMovementScript.isMoving)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns player if it is this player or anyone ahead of it, otherwise null; the leader search
	/// uses it to avoid joining a queue this player is already ahead in.
	/// </summary>
	public Player findInLeaders(Player player)
	{
		if (player == this)
		{
			return this;
		}
		if (leader != null)
		{
			return leader.findInLeaders(player);
		}
		return null;
	}

	public Player findInFollowers(Player player)
	{
		if (player == this)
		{
			return this;
		}
		if (follower != null)
		{
			return follower.findInFollowers(player);
		}
		return null;
	}

	public void SetCheckForLeader(bool check)
	{
		checkForLeaders = check;
	}

	/// <summary>
	/// A waiting player with no leader looks for a queue tail: either a lone leader under user
	/// control, or a following player with this player nowhere ahead of it.
	/// </summary>
	public void CheckForLeaderConnection()
	{
		if (!checkForLeaders) return;

		if (status == Status.waiting && leader == null)
		{
			foreach (Player searchPlayer in allPlayers)
			{
				if (searchPlayer != this && searchPlayer.follower == null && searchPlayer.myCharacter.isAlive() && searchPlayer.gameObject.activeInHierarchy)
				{
					bool isCandidateToBeFollowed = false;
					if (searchPlayer.status == Status.leader && searchPlayer.myMovementScript.canUserMove)
					{
						// This player is a potential leader to follow
						isCandidateToBeFollowed = true;
					}
					else if (searchPlayer.status == Status.followingLeader && searchPlayer.findInLeaders(this) == null)
					{
						isCandidateToBeFollowed = true;
					}
				
					if (isCandidateToBeFollowed)
					{
						List<Player> playersQueue = searchPlayer.GetPlayersQueue();
						foreach(Player queuePlayer in playersQueue)
						{
							// A queue counts as near if any member is within maxDistanceToFollow
							// in 3D and within maxHeightToFollow vertically. With limits of 30 and
							// 5, a member 20 away but 6 higher does not count.
							if (Vector3.Distance(gameObject.transform.position, queuePlayer.gameObject.transform.position) <= maxDistanceToFollow)
							{
								if (Mathf.Abs(gameObject.transform.position.y - queuePlayer.gameObject.transform.position.y) <= maxHeightToFollow)
								{
									AddToQueueByProximity(searchPlayer);
									break;
								}
							}
						}
						// This break ends the scan after the first candidate, whether or not any
						// of its members was in range.
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Inserts this player behind the queue member whose back point is nearest. If that member
	/// already had a follower, the follower is re-linked behind this player.
	/// </summary>
	private void AddToQueueByProximity(Player leaderPlayer)
	{
		if (debugQueue) Debug.Log("Adding " + myCharacter.uid + " by proximity...");
		List<Player> playersQueue = leaderPlayer.GetPlayersQueue();
		Player nearestPlayer = leaderPlayer;
		float nearestPlayerDistance = 100000000000;
		if (playersQueue.Count == 1)
		{
			if (debugQueue) Debug.Log("Only 1 element in queue");
			nearestPlayer = playersQueue[0];
		}
		else
		{
			foreach (Player queuePlayer in playersQueue)
			{
				// Distance is measured to each member's back transform, the same point a follower
				// walks to.
				float distance = Vector3.Distance(transform.position, queuePlayer.myMovementScript.avatarObjectBackTransform.position);
				if (debugQueue) Debug.Log("Distance to " + queuePlayer.myCharacter.uid + " (" + queuePlayer.myMovementScript.avatarObjectBackTransform.position + "): " + distance);
				if (distance < nearestPlayerDistance)
				{
					nearestPlayer = queuePlayer;
					nearestPlayerDistance = distance;
				}
			}
		}
		if (nearestPlayer != null)
		{
			// First check that the queue didn't change
			foreach (Player queuePlayer in playersQueue)
			{
				if (queuePlayer == nearestPlayer)
				{
					// The old follower is captured first because SetLeader(queuePlayer) calls
					// SetFollower, which detaches it. Example: queue A, B, C with B nearest gives
					// A, B, this, C.
					Player nearestPlayerFollower = queuePlayer.follower;
					if (debugQueue) Debug.Log("PlayerQueue adding " + myCharacter.uid + " after " + queuePlayer.myCharacter.uid);
					SetLeader(queuePlayer);
					if (nearestPlayerFollower != null)
					{
						nearestPlayerFollower.SetLeader(this);
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// Keeps a follower linked while any queue member from the head down to its direct leader is
	/// within maxDistanceToLooseLeader and maxHeightToLooseLeader. Members behind it are never
	/// tested.
	/// </summary>
	public void CheckLeaderConnection()
	{
		if (status == Status.followingLeader)
		{
			bool foundLeader = false;
			if (leader != null)
			{
				// The leader must itself be a leader or be following someone; otherwise the
				// connection counts as lost.
				if (leader.status == Status.leader || leader.leader != null)
				{
					if (myCharacter.isAlive() && leader.myCharacter.isAlive() && leader.gameObject.activeInHierarchy && gameObject.activeInHierarchy)
					{
						List<Player> playersQueue = GetPlayersQueue();
						foreach(Player queuePlayer in playersQueue)
						{
							if (Vector3.Distance(gameObject.transform.position, queuePlayer.gameObject.transform.position) <= maxDistanceToLooseLeader)
							{
								if (Mathf.Abs(gameObject.transform.position.y - queuePlayer.gameObject.transform.position.y) <= maxHeightToLooseLeader)
								{
									foundLeader = true;
									break;
								}
							}
							// The range test runs before this break, so the direct leader is the
							// last member tested.
							if (queuePlayer == leader)
							{
								break;
							}
						}
					}
				}
			}
			if (!foundLeader && leader != null)
			{
				// The old status is captured before SetLeader(null), whose status check would
				// already switch it to waiting.
				Status oldStatus = status;
				SetLeader(null);
				if (oldStatus == Status.followingLeader)
				{
					status = Status.lost;
					StopCoroutine("ResetLostStatus");
					// After lostLeader seconds ResetLostStatus returns the player to waiting and
					// searches for a new leader straight away.
					StartCoroutine(ResetLostStatus(resetStatusTimes.lostLeader));
				}
			}
		}
	}

	/// <summary>
	/// Only mirrors the moving flag into the status animators.
	/// </summary>
	public void OnMovementStarted(Vector3 toPosition)
	{
		if (statusIconsAnimator != null)
		{
			statusIconsAnimator.SetBool("isMoving", true);
		}
		if (statusAnimators.Count > 0)
		{
			foreach (Animator stateAnimator in statusAnimators)
			{
				stateAnimator.SetBool("isMoving", true);
			}
		}
	}

	/// <summary>
	/// Returns false when already within half a box of the leader's back on the horizontal plane,
	/// or when another live queue member ahead of this player sits within one box while the
	/// leader's back is farther than one box, so the follower does not push into the line.
	/// </summary>
	protected bool DoINeedToFollowMyLeader()
	{
		if (leader == null || !leader.gameObject.activeInHierarchy) return false;

		// Test if I can reach my leader without going through the line
		Vector3 myPos = transform.position;
		Vector3 leaderPos = leader.myMovementScript.avatarObjectBackTransform.position;

		float myPosY = myPos.y;
		// Height is ignored for the distance tests; this player's own height is kept in myPosY
		// and only checked against queue members.
		leaderPos.y = 0;
		myPos.y = 0;

		// Distances are floored before comparing. With boxSize 2, a distance of 1.9 floors to 1
		// and counts as near enough.
		float distanceIMyLeader = Mathf.Floor(Vector3.Distance(myPos, leaderPos));
		if (distanceIMyLeader <= myMovementScript.boxSize / 2)
		{
			// Near enough...
			return false;
		}

		// It's not near enough, lets see if someone else is in between
		List<Player> playersQueue = leader.GetPlayersQueue();

		// Only members ahead of this player in the queue are tested; the loop stops on reaching
		// this player.
		foreach(Player queuePlayer in playersQueue)
		{
			if (queuePlayer == this)
			{
				// I enough in the queue, if we didn't find anyone else in between, we can stop here, my leader is reachable
				break;
			}
			if (!queuePlayer.gameObject.activeInHierarchy || !queuePlayer.myCharacter.isAlive()) continue;

			Vector3 queuePlayerPos = queuePlayer.gameObject.transform.position;
			float diffY = myPosY - queuePlayerPos.y;
			queuePlayerPos.y = 0;
			float distanceIQueuePlayer = Mathf.Floor(Vector3.Distance(myPos, queuePlayerPos));
			// diffY is signed, so a queue member far above this player still passes this test;
			// only members lower by more than one box are excluded.
			if (distanceIQueuePlayer <= myMovementScript.boxSize && diffY <= myMovementScript.boxSize)
			{
				// We're very closed, maybe too much...
				if (distanceIMyLeader <= myMovementScript.boxSize)
				{
					// Mmm... very closed indeed, there is no more space, although too closed, maybe it's more that reachable...
					return true;
				}
				else
				{
					// Ahhh, well, nevermind...
					return false;
				}
			}
		}

		// No live member ahead is in the way, so the leader is worth walking to.
		return true;
	}

	/// <summary>
	/// When this player finishes a move, its follower and focused enemies are sent after it. Its
	/// own auto-move is dropped if it is already close enough to its leader.
	/// </summary>
	public void OnMovementEnded(Vector3 position)
	{
		if (!followMePaused)
		{
			FollowMe();
		}

		if (leader != null
			&& myMovementScript.GetAutoMoveTowards() != null
			&& !DoINeedToFollowMyLeader())
		{
			myMovementScript.SetAutoMoveTowards(null);
		}
		if (statusIconsAnimator != null)
		{
			statusIconsAnimator.SetBool("isMoving", false);
		}
		if (statusAnimators.Count > 0)
		{
			foreach (Animator stateAnimator in statusAnimators)
			{
				stateAnimator.SetBool("isMoving", false);
			}
		}
	}

	protected IEnumerator ResetFollowMePaused(float time)
	{
		if (debug) Debug.Log("Player " + gameObject.name + ": Pausing the follower a little bit to let me move... " + time);
		yield return new WaitForSeconds(time);
		// The flag is cleared before FollowMe so the follower restart is not blocked by it.
		followMePaused = false;
		// Note that after collision, the leader may still be moving
		FollowMe();
	}

	protected IEnumerator ResetConfuseStatus(float time)
	{
		if (debug) Debug.Log("Player " + gameObject.name + ": Pausing in confuse state a little bit because I do not know what to do... " + time);
		yield return new WaitForSeconds(time);
		// The status check keeps a newer status, such as following a new leader, from being
		// overwritten.
		if (status == Status.confuse) {
			status = Status.waiting;
		}
	}

	protected IEnumerator ResetLostStatus(float time)
	{
		if (debug) Debug.Log("Player " + gameObject.name + ": Pausing in lost state a little bit because I'm lost my leader... " + time);
		yield return new WaitForSeconds(time);
		if (status == Status.lost) {
			status = Status.waiting;
			CheckForLeaderConnection();
		}
	}

	public void FollowMe()
	{
		// Lets make my follower to follow me
		// AND my enemies to go straight to my position
		if (follower != null)
		{
			follower.FollowTheLeader();
		}
		if (focusedByEnemies.Count > 0)
		{
			// Iterating a copy keeps the loop independent of changes to focusedByEnemies while
			// each enemy reacts.
			Enemy[] focusedByEnemiesCopy = new Enemy[focusedByEnemies.Count];
			focusedByEnemies.CopyTo(focusedByEnemiesCopy);
			foreach (Enemy enemy in focusedByEnemiesCopy)
			{
				enemy.FollowTheLeader();
			}
		}
	}

	public void FollowTheLeader()
	{
		// Restarting by name means at most one follow attempt is pending; it only starts again if
		// following is allowed and the component is active.
		StopCoroutine("FollowTheLeaderCoroutine");
		if (leader != null && !followMePaused && followLeaders && isActiveAndEnabled)
		{
			StartCoroutine("FollowTheLeaderCoroutine");
		}
	}

	/// <summary>
	/// Besides stopping the pending attempt, clears any auto-move already under way.
	/// </summary>
	public void DisableFollowLeaders()
	{
		StopCoroutine("FollowTheLeaderCoroutine");
		followLeaders = false;
		myMovementScript.SetAutoMoveTowards(null);
	}

	public void EnableFollowLeaders()
	{
		followLeaders = true;
		FollowTheLeader();
	}

	public IEnumerator FollowTheLeaderCoroutine()
	{
		// The range check can unlink the leader, so the conditions below are checked only after
		// it.
		CheckLeaderConnection();
		if (leader != null && myCharacter.isAlive() && leader.gameObject.activeInHierarchy && !followMePaused && DoINeedToFollowMyLeader())
		{
			MovementHandler leaderMovementScript = leader.myMovementScript;

			if (myMovementScript.avatarObjectBackTransform != null && leaderMovementScript != null)
			{
				// The target is the leader's back position captured now, before the waits, with
				// the leader's root position as reference.
				Vector3 leaderPosition = leaderMovementScript.avatarObjectBackTransform.position;
				List<Vector3> referencePositions = new List<Vector3>();
				referencePositions.Add(leader.transform.position);

				// Wait a couple of cycles to give time if the leader is recently moved and let the colliders re-update
				yield return new WaitForFixedUpdate();
				// Two fixed steps give a leader that just moved time for its colliders to update;
				// the pause flag and leader are checked again afterwards.
				yield return new WaitForFixedUpdate();

				if (!followMePaused && leader != null)
				{
					// ----------------------------------------------------------------------------------
					AutoMoveTowards autoMoveTowards = new AutoMoveTowards(leaderPosition, referencePositions);
					// Collisions at the end of the move are reported to the leader's handler,
					// while an unreachable target is handled here.
					autoMoveTowards.OnLastMovementCollision = leader.OnFollowerAutoMoveCollision;
					autoMoveTowards.OnUnreachable = OnFollowLeaderAutoMoveUnreachable;
					myMovementScript.SetAutoMoveTowards(autoMoveTowards);
				}
			}
			else
			{
				Debug.LogWarning("I do not know where my back is at");
			}
		}
	}

	/// <summary>
	/// A follower that cannot reach its leader aborts, detaches and stays confused for
	/// confuseBecauseUnreachable plus up to a tenth more (3 to 3.3 seconds with the defaults)
	/// before returning to waiting.
	/// </summary>
	private void OnFollowLeaderAutoMoveUnreachable(AutoMoveTowards autoMoveTowards, AutoMoveTowards.MovementEvent movementEvent)
	{
		if (leader != null)
		{
			if (debug) Debug.Log("Player " + gameObject.name + ": I cannot follow my leader " + leader.gameObject.name + ". Destination unreachable");
			autoMoveTowards.DoAbort();
			SetLeader(null);
			status = Status.confuse;
			StopCoroutine("ResetConfuseStatus");
			StartCoroutine(ResetConfuseStatus(resetStatusTimes.confuseBecauseUnreachable + UnityEngine.Random.Range(0.0f, resetStatusTimes.confuseBecauseUnreachable / 10.0f)));
		}
	}

	private void OnFollowerAutoMoveCollision(AutoMoveTowards autoMoveTowards, AutoMoveTowards.MovementEvent movementEvent, Collision other, GameObject followerGameObject)
	{
		if (debug) Debug.Log("Player " + gameObject.name + ": Collision in follower automove detected: Follower '" + followerGameObject.gameObject.name + "' with object '" + other.gameObject.name + "'");

		// Acts only when this leader's direct follower hit this leader itself. The leader then
		// pauses FollowMe for 1.5 to 1.65 seconds with the defaults, after which
		// ResetFollowMePaused restarts the follower.
		if (other.gameObject == gameObject && follower != null && followerGameObject == follower.gameObject)
		{
			if (debug) Debug.Log("Collision detected between Leader & Follower");
			autoMoveTowards.DoAbort();
			// Pause the movement of the leader a little bit?
			followMePaused = true;
			StartCoroutine(ResetFollowMePaused(resetStatusTimes.collisionWithLeader + UnityEngine.Random.Range(0.0f, resetStatusTimes.collisionWithLeader / 10.0f)));
		}
	}

	/// <summary>
	/// Only raises the death events; the dead status itself is set by CheckPlayerStatus once
	/// isAlive returns false.
	/// </summary>
	public void OnCharacterHealthKill(Character.HealthDecrementOperation operation)
	{
		OnDieEvents.Invoke();
	}
}
