/*
 * Runs an enemy's AI: it picks the nearest living player in range as its leader, follows that
 * player with auto-movement, drops it when it gets too far away, and turns its model while idle.
 * Periodic checks are started with InvokeRepeating in OnEnable and all stopped in OnDisable. Every
 * status change goes through the status property, which calls OnStatusChange to notify the patrol
 * component, drive the animators and play sounds. SetLeader keeps the player's enemy focus in step
 * with the leader field and raises the connect and disconnect events. Collisions apply damage
 * through Character, and a kill reported by Character sets the status to dead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

[SelectionBase()]
[RequireComponent(typeof(Character))]
public class Enemy : MonoBehaviour {
	/// <summary>
	/// The player being followed, or null. Change it through SetLeader so that the focus calls and
	/// events stay paired.
	/// </summary>
	protected Player leader;
	public bool debug = false;
	public bool debugShowStatusGizmo = false;
	/// <summary>
	/// Damage this enemy deals on collision. Awake overwrites it from the character's role when a
	/// role is set.
	/// </summary>
	[HideInInspector] public Character.HealthDecrementType damageType = Character.HealthDecrementType.Normal;
	[HideInInspector] public int damageAmount = 5;

	[Header("Required configuration")]
	public GameObject prefabMovementColliders;
	public GameObject prefabEnemyStatus;
	public GameObject enemyStatusPlaceholder;

	[HideInInspector] public Animator statusIconsAnimator;
	public bool faceModelToPlayersInRange;
	[Header("Random MODEL rotation")]
	public bool randomRotationInInit;
	/// <summary>
	/// Compared against an integer Random.Range(1,100), which gives 1..99. A value of 0 never turns
	/// the model, and 99 or 100 turns it on every call.
	/// </summary>
	[Range(0f, 100f)] public int randomModelRotationProbabilityPercent;
	public bool randomRotationNegatives = true;
	/// <summary>
	/// Null means no turn is in progress. UpdateModelRotation slerps toward this value and clears
	/// it on arrival.
	/// </summary>
	protected Quaternion? modelRotationDestination;
	public FaceObjectsToPlayersInRange[] faceObjectsToPlayersInRange;
	/// <summary>
	/// NegativeInfinity marks the timer as not yet seeded. FixedUpdate seeds it on its first run.
	/// </summary>
	private float randomModelRotationTime = Mathf.NegativeInfinity;
	public float modelRotationTimerSeconds = 1f;
	public float randomModelRotationSpeed = 10f;

	[Header ("----------------------------")]
	public EnemyResetStatusTimes resetStatusTimes;
	
	[HideInInspector] public MovementHandler myMovementScript;
	[HideInInspector] public Character myCharacter;
	[HideInInspector] public EnemyPatrol patrolScript;
	/// <summary>
	/// The setter only reacts to a real change. It records prevStatus first and then calls
	/// OnStatusChange, so assigning the current value again does nothing.
	/// </summary>
	public Status status {
		get {
			return _status;
		}
		set {
			if (value != this._status) {
				prevStatus = _status;
				this._status = value;
				OnStatusChange(prevStatus, _status);
			}
		}
	}
	[HideInInspector] public Status prevStatus = Status.none;
	private Status _status = Status.none;
	/// <summary>
	/// A leader is picked inside the follow ranges and only dropped beyond the lose ranges. With
	/// the defaults (30/10 and 50/20), a player 40 units away keeps being followed but is not newly
	/// picked.
	/// </summary>
	[HideInInspector] public float maxDistanceToFollow = 30;
	[HideInInspector] public float maxHeightToFollow = 10;
	[HideInInspector] public float maxDistanceToLooseLeader = 50;
	[HideInInspector] public float maxHeightToLooseLeader = 20;
	/// <summary>
	/// These intervals are read only in OnEnable, so a change takes effect on the next enable.
	/// </summary>
	protected float CheckPlayerConnectionTimerSeconds = .5f;
	protected float CheckForPlayerConnectionTimerSeconds = .7f;
	protected float checkEnemyStatusTimerSeconds = .5f;
	protected Coroutine lastStatusCoroutine;
	[Header("Check & attack players in range")]
	public bool checkPlayersInRange = true;
	public bool moveToPlayersInRange = true;
	/// <summary>
	/// Child animators that have a "newStatus" parameter, collected in Start. They receive status,
	/// movement and shoot updates.
	/// </summary>
	[HideInInspector] protected List<Animator> statusAnimators = new List<Animator>();

	protected Quaternion currentCheckPlayersRotation;

	public UnityEvent OnConnectToLeaderEvents, OnDisconnectFromLeaderEvents, OnDieEvents;
	/// <summary>
	/// Cached once in Start from the level manager and scanned by CheckForPlayerConnection.
	/// </summary>
	private Player[] allPlayers;

	// ------------------------------------------------------------------------------------
	public void SetCheckPlayersInRange(bool check) {
		this.checkPlayersInRange = check;
	}
	
	// ------------------------------------------------------------------------------------
	void Awake () {
		myMovementScript = GetComponent<MovementHandler>();
		myCharacter = GetComponent<Character>();
		patrolScript = GetComponent<EnemyPatrol>();

		// Auto-move stays on unless range checking is enabled and moving toward players in range
		// is disabled.
		myMovementScript.canAutoMove = true;
		if (checkPlayersInRange) myMovementScript.canAutoMove = moveToPlayersInRange;
        if (Application.isPlaying)
        {
            // The spawned movement colliders are parented to the enemy, and each one is pointed at
            // this enemy's movement script.
            GameObject movementCollider = Instantiate(prefabMovementColliders, transform.position, Quaternion.identity, transform);
            foreach (MovementCollider mc in movementCollider.GetComponentsInChildren<MovementCollider>())
            {
                mc.movementScript = myMovementScript;
            }
            GameObject enemyStatus = Instantiate(prefabEnemyStatus, enemyStatusPlaceholder.transform.position, Quaternion.identity, enemyStatusPlaceholder.transform);
            // The first Animator in the status prefab drives the status icons. Start leaves it out
            // of statusAnimators.
            statusIconsAnimator = enemyStatus.GetComponentInChildren<Animator>();
        }

		// Role values replace the inspector defaults for ranges and damage.
		if (myCharacter.role != null) {
			SetPropertiesFromRole(myCharacter.role);
		}
	}

	public void SetPropertiesFromRole(CharacterRole role) {
		maxDistanceToFollow = role.maxDistanceToFollow;
		maxHeightToFollow = role.maxHeightToFollow;
		maxDistanceToLooseLeader = role.maxDistanceToLooseLeader;
		maxHeightToLooseLeader = role.maxHeightToLooseLeader;
		damageAmount = role.damageAmount;
		damageType = role.damageType;
		if (debug)
			Debug.Log("Enemy: " + myCharacter.role.uid + " Setting properties from role " + role.uid);
	}

	void Start () {
		allPlayers = GameManager.Instance.gameScenePlayLevelManager.allPlayers;
        
        if (randomRotationInInit && myMovementScript.avatarObject != null)
        {
            // The integer Random.Range(0,4) gives 0..3, so the model turns by 0, 90, 180 or 270
            // degrees.
            myMovementScript.avatarObject.transform.rotation = myMovementScript.avatarObject.transform.rotation * Quaternion.Euler(0, UnityEngine.Random.Range(0,4)*90, 0);
        }
				
		// Inactive children are included in the search. The check below then keeps only
		// initialized, active animators, and the brace-less if governs the whole parameter loop.
		foreach (Animator animator in GetComponentsInChildren<Animator>(true)) {
			if (animator == statusIconsAnimator) continue;
			if (animator != null && animator.isInitialized && animator.isActiveAndEnabled && animator.gameObject.activeSelf)
			foreach (AnimatorControllerParameter parameter in animator.parameters)	{
				if (parameter.name == "newStatus") {
					statusAnimators.Add(animator);
					break;
				}
			}
		}

		leader = null;
		myMovementScript.canUserMove = false;
	}

	void OnDisable() {
		// Clearing the fields directly bypasses SetLeader and the status setter, so no disconnect
		// or status-change callbacks run. The next CheckEnemyStatus then starts again from none.
		// CancelInvoke also drops a pending SetPatrollingStatus.
		leader = null;
		_status = Status.none;
		CancelInvoke();
	}
	
	void OnEnable() {
		// Random first delays spread the checks of many enemies across different frames.
		InvokeRepeating("CheckPlayerConnection", Random.Range(.4f, .7f), CheckPlayerConnectionTimerSeconds);
		InvokeRepeating("CheckForPlayerConnection", Random.Range(.1f, .9f), CheckForPlayerConnectionTimerSeconds);
		InvokeRepeating("CheckEnemyStatus", Random.Range(.5f, 1f), checkEnemyStatusTimerSeconds);
		InvokeRepeating("ApplyRandomModelRotation", Random.Range(.5f, 1f), modelRotationTimerSeconds);
	}
	
	public void FixedUpdate () {
		if (gameObject.activeInHierarchy) {
			UpdateModelRotation();
			UpdateObjectsRotation();
			
			// Trace with a timer of 1: seeded at 5.5, the rotation first fires once Time.time
			// passes 6.5 and then roughly every second after that.
			if (randomModelRotationTime == Mathf.NegativeInfinity) {
				randomModelRotationTime = Time.time + UnityEngine.Random.Range(.3f, 1f);
			}
			if (randomModelRotationTime < (Time.time - modelRotationTimerSeconds)) {
				randomModelRotationTime = Time.time;
				ApplyRandomModelRotation();
			}
		}
	}

	void Update () {
	}

	private void ApplyRandomModelRotation() {
		// Random turns only happen while idle and only if range checking is on.
		if (status == Status.guarding || status == Status.waiting || status == Status.patrolling) {
			if (checkPlayersInRange) {
				if (UnityEngine.Random.Range(1,100) <= randomModelRotationProbabilityPercent) {
					bool isRotationPositive = true;
					if (randomRotationNegatives) isRotationPositive = UnityEngine.Random.Range(0,2) == 0;
					// The model turns by a quarter turn from its current rotation. The yaw is then
					// snapped to the nearest multiple of 90; for example, 268.7 becomes
					// round(2.985)·90 = 270.
					modelRotationDestination = myMovementScript.avatarObject.transform.rotation * Quaternion.Euler(0, isRotationPositive ? 90 : -90, 0);
					Vector3 euler = modelRotationDestination.Value.eulerAngles;
					euler.y = Mathf.Round(euler.y / 90) * 90;
					modelRotationDestination = Quaternion.Euler(euler);
					if (myCharacter.audioRotate!=null) myCharacter.audioRotate.Play();
				}
			}
		}
	}
	
	public void ModelRotationFaceLeader() {
		if (leader == null || !faceModelToPlayersInRange) return;
		
		Transform myTransform = myMovementScript.avatarObject.transform;
		Transform aPlayerTransform = leader.transform;
		Vector3 direction = aPlayerTransform.position - myTransform.position;
		// Flattening the height difference limits the turn to yaw.
		direction.y = 0;
		modelRotationDestination = Quaternion.LookRotation(direction);
	}
	
	public void ModelRotationReset() {
		// Identity faces the model toward world forward.
		modelRotationDestination = Quaternion.identity;
	}
	
	private void UpdateModelRotation() {
		// Guarding is not in this list, so a destination set while guarding is not applied until
		// the status changes.
		if (status == Status.waiting || status == Status.patrolling || status == Status.followingLeader) {
			if (moveToPlayersInRange) {
				// Moving or being temporarily locked discards the pending turn, so the walking
				// direction controls the facing.
				if (myMovementScript.isMoving || myMovementScript.IsMovementLockedTemporarily()) {
					modelRotationDestination = null;
				}
			}
			
			if (modelRotationDestination != null) {
				myMovementScript.avatarObject.transform.rotation = Quaternion.Slerp(myMovementScript.avatarObject.transform.rotation, modelRotationDestination.Value, Time.fixedDeltaTime * randomModelRotationSpeed);
				// A slerp only approaches its target. Comparing the formatted Euler strings treats
				// the turn as finished once the angles agree to the precision Vector3.ToString
				// prints.
				if (myMovementScript.avatarObject.transform.rotation.eulerAngles.ToString() == modelRotationDestination.Value.eulerAngles.ToString()) {
					modelRotationDestination = null;
				}
			}
		}
	}
	
	/// <summary>
	/// Links a child transform that should face the leader to the range of relative yaw, in degrees
	/// (min x, max y), within which it may turn.
	/// </summary>
	[System.Serializable] public class FaceObjectsToPlayersInRange {
		public Transform target;
		public Vector2 clampY = new Vector2(-90, 90);
		protected Vector3 currentRotation;
		protected Vector3 destinationRotation;
	}
	
	public void ObjectsRotationReset() {
		foreach(FaceObjectsToPlayersInRange obj in faceObjectsToPlayersInRange) {
			// This sets world rotations, not local ones.
			obj.target.rotation = Quaternion.identity;
		}
	}
	
	private void UpdateObjectsRotation() {
		// This runs only while there is a leader. After the leader is lost, the objects keep their
		// last rotation until ObjectsRotationReset is called.
		if (faceObjectsToPlayersInRange.Length > 0 && leader != null) {
			Quaternion myRotation = myMovementScript.avatarObject.transform.rotation;
			foreach (FaceObjectsToPlayersInRange obj in faceObjectsToPlayersInRange) {
				Transform myTransform = obj.target;
				Transform aPlayerTransform = leader.transform;
				Vector3 direction = aPlayerTransform.position - myTransform.position;
				direction.y = 0;
				Quaternion rotation = Quaternion.LookRotation(direction);
				Vector3 euler = rotation.eulerAngles;
				
				// This is the yaw of the enemy model relative to the object's look direction,
				// wrapped into -180..180, so -270 becomes 90 and 340 becomes -20. The object only
				// turns while this stays inside clampY, and otherwise it keeps its last rotation.
				Vector3 relativeAngle = myRotation.eulerAngles - euler;
				if (relativeAngle.y < -180) relativeAngle.y += 360; else if (relativeAngle.y > 180) relativeAngle.y -= 360;
				
				if (relativeAngle.y >= obj.clampY.x && relativeAngle.y <= obj.clampY.y) {
					myTransform.rotation = Quaternion.Euler(euler.x, euler.y, euler.z);
				}
			}
		}
	}

	public void ReceiveTriggerEnter(Collider other) {
	}
	
	public void ReceiveCollisionEnter(Collision other) {
		// Lets another component pass a collision in so that it is handled the same way as one on
		// this object.
		OnCollisionEnter(other);
	}

	void OnCollisionEnter(Collision other) {
		Player player = other.gameObject.GetComponent<Player> ();
		if (player != null) {
			if (debug) Debug.Log("Enemy has hit a player or vice-versa");
			// The enemy takes the player's damage first, and the player is hit back only if the
			// enemy is still alive afterwards.
			if (myCharacter.role.killPlayers) {
				HealthDecrement(player.damageAmount, player.damageType, player);
				if (myCharacter.isAlive()) player.HealthDecrement(damageAmount, damageType, this);
			}
		}
		
		Enemy enemy = other.gameObject.GetComponent<Enemy> ();
		if (enemy != null) {
			if (debug) Debug.Log("Enemy has hit another enemy");
			if (myCharacter.role.killEnemies) {
				// Damage goes one way, from this enemy to the other. The other enemy's own
				// collision handler applies its own role's rule.
				if (myCharacter.isAlive() && enemy.myCharacter.isAlive()) enemy.HealthDecrement(damageAmount, damageType, this);
			}
		}
	}

	/// <summary>
	/// The three overloads differ only in the cause type, which is ignored. Each returns
	/// Character.HealthDecrement's result.
	/// </summary>
	public bool HealthDecrement(int amount, Character.HealthDecrementType operationType, Enemy enemyWhoCausedIt) {
		return myCharacter.HealthDecrement(new Character.HealthDecrementOperation(amount, operationType));
	}
	public bool HealthDecrement(int amount, Character.HealthDecrementType operationType, Player playerWhoCausedIt) {
		return myCharacter.HealthDecrement(new Character.HealthDecrementOperation(amount, operationType));
	}
	public bool HealthDecrement(int amount, Character.HealthDecrementType operationType, TileEvent tileEventWhoCausedIt) {
		return myCharacter.HealthDecrement(new Character.HealthDecrementOperation(amount, operationType));
	}

	// ------------------------------------------------------------------------------------
	public void SetLeader(Player leader) {
		SetLeader (leader, true);
	}
	public void SetLeader(Player leader, bool checkEnemyStatus) {
		// Setting the same leader again returns early, so the connect events are not raised twice.
		if (leader == this.leader) return;

		if (this.leader != null && this.leader != leader) {
			Player previousLeader = this.leader;
			previousLeader.RemoveEnemyFocus(this);
			// The field is cleared before the disconnect callback runs, so the handlers already
			// see no leader.
			this.leader = null;
			OnDisconnectFromLeader(previousLeader);
		}
		
		this.leader = leader;

		if (this.leader != null) {
			// The status is set before the focus and connection steps, so OnStatusChange already
			// sees followingLeader.
			status = Status.followingLeader;
			this.leader.AddEnemyFocus(this);
			// This can drop the new leader straight away if it is outside the lose ranges, which
			// is why leader is tested again before OnConnectToLeader.
			CheckPlayerConnection();
			if (this.leader != null) OnConnectToLeader(this.leader);
		}

		// CheckEnemyStatus and the kill handler pass false here to avoid re-entering
		// CheckEnemyStatus.
		if (checkEnemyStatus) CheckEnemyStatus();
	}
	
	public Player GetLeader() {
		return leader;
	}

	// ------------------------------------------------------------------------------------
	public void OnConnectToLeader(Player leader) {
		if (leader == null) return;
		
		leader.AddEnemyFocus(this);
		FollowTheLeader();
		// After the follow coroutine is started, the movement script is told to wait before its
		// next move.
		myMovementScript.WaitUntilNextMove();
		if (debug) Debug.Log("Enemy " + this.gameObject.name + ": OnConnectToLeader " + leader.gameObject.name);
		
		OnConnectToLeaderEvents.Invoke();
	}

	// ------------------------------------------------------------------------------------
	public void OnDisconnectFromLeader(Player leader) {
		if (leader == null) return;
		
		leader.RemoveEnemyFocus(this);
		if (debug) Debug.Log("Enemy " + this.gameObject.name + ": OnDisconnectFromLeader " + leader.gameObject.name);
		// Clearing the auto-move target stops the enemy from walking to the old leader's position.
		if (myMovementScript.GetAutoMoveTowards() != null) {
			myMovementScript.SetAutoMoveTowards(null);
		}
		
		OnDisconnectFromLeaderEvents.Invoke();
	}
	
	// ------------------------------------------------------------------------------------
	public void OnStatusChange(Status oldStatus, Status status) {
		// The status parameter hides the property of the same name in this method. The patrol
		// component is told about the change before the animations run.
		if (patrolScript != null && patrolScript.isActiveAndEnabled) {
			patrolScript.OnStatusChange(oldStatus, status);
		}

		StopCoroutine("OnStatusChangeCoroutine");
		// Stopping the previous run by its handle means only the latest change's coroutine goes on
		// past its wait.
		if (lastStatusCoroutine != null) this.StopCoroutine(lastStatusCoroutine);
		lastStatusCoroutine = StartCoroutine(OnStatusChangeCoroutine(oldStatus, status));

		if (status == Status.followingLeader) {
			if (myCharacter.audioFollowingLeader != null) myCharacter.audioFollowingLeader.Play();
			GameManager.Instance.audioManager.PlaySound(myCharacter.soundFollowingLeader);
		}
		if (status == Status.lost) {
			if (myCharacter.audioLost != null) myCharacter.audioLost.Play();
			GameManager.Instance.audioManager.PlaySound(myCharacter.soundLost);
		}
	}

	/// <summary>
	/// Status values are sent to animators as integers, so the enum order in Status decides the
	/// parameter values.
	/// </summary>
	public IEnumerator OnStatusChangeCoroutine(Status oldStatus, Status status) {
		if (debug) Debug.Log("Enemy " + this.gameObject.name + ": status changed from " + oldStatus + " to >> " + status);
		
		if (statusIconsAnimator != null && statusIconsAnimator.gameObject.activeInHierarchy) {
			statusIconsAnimator.SetInteger("newStatus", (int)status);
			statusIconsAnimator.SetBool("isMoving", myMovementScript.isMoving);
			if (oldStatus != Status.none) {
				// No switch trigger is sent on the first status after none.
				statusIconsAnimator.SetTrigger("switchStatus");
			}
		}
		 
		if (statusAnimators.Count > 0) {
			// On the first status, the body animators wait a random 0–2 s, which offsets their
			// animations across enemies. If another change arrives in that time, this run is
			// stopped and the steps below are skipped.
			if (oldStatus == Status.none) yield return new WaitForSeconds(Random.Range(0f,2f));
			foreach (Animator animator in statusAnimators) {
				animator.SetInteger("newStatus", (int)status);
				animator.SetBool("isMoving", myMovementScript.isMoving);
			}
		}

		// Leaving followingLeader resets the model and object facing and tells the shooting
		// component that its targets are gone.
		if (oldStatus == Status.followingLeader && faceModelToPlayersInRange) {
			ModelRotationReset();
			ObjectsRotationReset();
		}
		if (oldStatus == Status.followingLeader && GetComponent<EnemyShootProjectiles>() != null) {
			GetComponent<EnemyShootProjectiles>().OnTargetLostAll();
		}
		
		if (status == Status.followingLeader) {
			if (faceModelToPlayersInRange)
				ModelRotationFaceLeader();
			else {
				// When only the objects are set to face players, the model is still pointed at the
				// leader.
				if (faceObjectsToPlayersInRange.Length > 0) ModelRotationFaceLeader();
			}
			
			if (GetComponent<EnemyShootProjectiles>() != null) {
				GetComponent<EnemyShootProjectiles>().OnTargetAcquiredAll();
			}
		}
	}
	
	public void OnTriggerShoot() {
		foreach (Animator animator in statusAnimators) {
			animator.SetTrigger("shoot");
		}
	}

	public void OnNullTileEnter() {
		
	}
	
	// ------------------------------------------------------------------------------------
	public void OnTileEnter() {
		
	}
	
	// ------------------------------------------------------------------------------------
	public void CheckEnemyStatus() {
		// A dead character moves to dead once and is dropped from its leader without a nested
		// status check.
		if (!myCharacter.isAlive()) {
			if (status != Status.dead) {
				SetLeader(null, false);
				status = Status.dead;
			}
			return;
		}

		// Restart after death or disable: waiting when range checking is on, guarding when it is
		// off.
		if (status == Status.dead || status == Status.none) {
			SetLeader(null, false);
			if (checkPlayersInRange) {
				status = Status.waiting;
			} else {
				status = Status.guarding;
			}
			return;
		}

		if (status == Status.guarding && checkPlayersInRange) status = Status.waiting;
		if (status == Status.waiting && !checkPlayersInRange) status = Status.guarding;
		
		if (status == Status.followingLeader) {
			if (leader == null) {
				status = Status.waiting;
			}
			else if(checkPlayersInRange && faceModelToPlayersInRange) ModelRotationFaceLeader();
		}

		if (status == Status.waiting || status == Status.guarding) {
			// The call is scheduled on each tick while idle. SetPatrollingStatus checks the status
			// again, because it may have changed during the second.
			if (patrolScript != null && patrolScript.isActiveAndEnabled) Invoke("SetPatrollingStatus", 1f);
		}
		
		if (status == Status.patrolling) {
			if (patrolScript == null || !patrolScript.isActiveAndEnabled) status = Status.waiting;
		}
	}
	
	protected void SetPatrollingStatus() {
		if (status == Status.waiting || status == Status.guarding) {
			if (patrolScript != null && patrolScript.isActiveAndEnabled) status = Status.patrolling;
		}
	}
	
	/// <summary>
	/// Picks the nearest living, active player within the follow ranges and switches to it only if
	/// it is not already the leader. Turning range checking off drops the current leader.
	/// </summary>
	private void CheckForPlayerConnection() {
		if (checkPlayersInRange) {
			if (status == Status.waiting || status == Status.patrolling || status == Status.followingLeader) {
				float nearestPlayersDistance = Mathf.Infinity;
				Player nearestPlayer = null;
				foreach (Player player in allPlayers) {
					if (player != this && player.myCharacter.isAlive() && player.gameObject.activeInHierarchy) {
						float distance = Vector3.Distance(gameObject.transform.position, player.gameObject.transform.position);
						float maxDistanceToFollowGood = maxDistanceToFollow;
						if (maxDistanceToFollowGood > 0) {
							// Stealth shrinks the range; for example, 30 / 2 = 15. A range of zero
							// or below is not divided.
							maxDistanceToFollowGood = maxDistanceToFollowGood / player.stealthModeFactor;
						}
						if (distance <= maxDistanceToFollowGood && distance < nearestPlayersDistance) {
							if (Mathf.Abs(gameObject.transform.position.y - player.gameObject.transform.position.y) <= maxHeightToFollow) {
								nearestPlayersDistance = distance;
								nearestPlayer = player;
							}
						}
					}
				}
				
				if (nearestPlayer != null && nearestPlayer != leader) {
					SetLeader(nearestPlayer);
				}
			}
		} else {
			if (leader != null) {
				SetLeader(null);
			}
		}
			
	}
	
	/// <summary>
	/// Keeps the leader only while both characters are alive and active and the leader is inside
	/// the lose ranges.
	/// </summary>
	private void CheckPlayerConnection() {
		if (status == Status.followingLeader) {
			bool isDistanceMatch = false;
			if (leader != null && myCharacter.isAlive() && leader.myCharacter.isAlive() && leader.gameObject.activeInHierarchy && gameObject.activeInHierarchy) {
				float maxDistanceToLooseLeaderGood = maxDistanceToLooseLeader;
				if (maxDistanceToLooseLeaderGood > 0) {
					maxDistanceToLooseLeaderGood = maxDistanceToLooseLeaderGood/ leader.stealthModeFactor;
				}
				if (Vector3.Distance(gameObject.transform.position, leader.gameObject.transform.position) <= maxDistanceToLooseLeaderGood) {
					if (Mathf.Abs(gameObject.transform.position.y - leader.gameObject.transform.position.y) <= maxHeightToLooseLeader) {
						isDistanceMatch = true;
					}
				}
			}
			if (!isDistanceMatch && leader != null) {
				Status oldStatus = status;
				// SetLeader(null) runs CheckEnemyStatus, which moves the status from
				// followingLeader to waiting, and the next line then sets lost. The patrolling
				// call queued in between finds lost and does nothing.
				SetLeader(null);
				if (oldStatus == Status.followingLeader) {
					status = Status.lost;
					StopCoroutine("ResetLostStatus");
					// The status returns to waiting after lostLeader ± 0.1 s; with the default of
					// 2, that is 1.9–2.1 s.
					StartCoroutine(ResetLostStatus(resetStatusTimes.lostLeader + Random.Range(-.1f, .1f)));
				}
			}
		}
	}
	
	// ------------------------------------------------------------------------------------
	public void OnMovementStarted(Vector3 toPosition) {
		// The status icons and body animators get the same isMoving flag as the movement.
		if (statusIconsAnimator != null && statusIconsAnimator.gameObject.activeInHierarchy) statusIconsAnimator.SetBool("isMoving", true);
		if (statusAnimators.Count > 0) {
			foreach (Animator animator in statusAnimators) {
				animator.SetBool("isMoving", true);
			}
		}
	}
	
	// ------------------------------------------------------------------------------------
	public void OnMovementEnded(Vector3 position) {
		if (leader != null) {
		}
		
		if (statusIconsAnimator != null && statusIconsAnimator.gameObject.activeInHierarchy) statusIconsAnimator.SetBool("isMoving", false);
		if (statusAnimators.Count > 0) {
			foreach (Animator animator in statusAnimators) {
				animator.SetBool("isMoving", false);
			}
		}
	}

	/// <summary>
	/// Durations in seconds for the temporary lost and confuse statuses.
	/// </summary>
	[System.Serializable] public class EnemyResetStatusTimes {
		public float lostLeader = 2f;
		public float confuseBecauseUnreachable = 3f;
		public float collisionWithLeader = 1.5f;
	}
	
	protected IEnumerator ResetConfuseStatus(float time) {
		if (debug) Debug.Log("Enemy " + this.gameObject.name + ": Pausing in confuse state a little bit because I do not know what to do... " + time);
		yield return new WaitForSeconds(time);
		
		// Only a status that is still confuse is reset, so a newer status set during the wait is
		// kept.
		if (status == Status.confuse) {
			status = Status.waiting;
		}
	}

	protected IEnumerator ResetLostStatus(float time) {
		if (debug) Debug.Log("Enemy " + this.gameObject.name + ": Pausing in lost state a little bit because I'm lost my leader... " + time);
		if (time > 0) yield return new WaitForSeconds(time);
		
		if (status == Status.lost) {
			status = Status.waiting;
			// Searching right away lets a nearby player be picked up again without waiting for the
			// next timed check.
			CheckForPlayerConnection();
		}
	}
	
	public void FollowTheLeader() {
		// On an inactive object, the coroutine could not start, so the leader is just cleared.
		if (!gameObject.activeInHierarchy) { 
			leader = null;
			return; 
		}
		if (myMovementScript.canAutoMove && status != Status.guarding) {
			// The coroutine is started by name so that this StopCoroutine by name can restart it.
			StopCoroutine("FollowTheLeaderCoroutine");
			StartCoroutine("FollowTheLeaderCoroutine");
		}
	}
	
	public IEnumerator FollowTheLeaderCoroutine() {
		CheckPlayerConnection();
		// The leader position is captured before two physics steps, and auto-move heads to that
		// captured point, not to where the leader is later.
		if (leader != null && myCharacter.isAlive() && leader.gameObject.activeInHierarchy && moveToPlayersInRange) {
			Vector3 leaderPosition = leader.transform.position;
			List<Vector3> referencePositions = new List<Vector3>();
			
			yield return new WaitForFixedUpdate();
			yield return new WaitForFixedUpdate();
			
			if (leader != null) {
				AutoMoveTowards autoMove = new AutoMoveTowards(leaderPosition, referencePositions);
				autoMove.OnLastMovementCollision = OnFollowLeaderAutoMoveCollision;
				autoMove.OnUnreachable = OnFollowLeaderAutoMoveUnreachable;
				myMovementScript.SetAutoMoveTowards(autoMove);
			}
		}
	}
	
	/// <summary>
	/// The gameObject parameter hides the component's own gameObject, so the log reads the enemy's
	/// name through this.gameObject.
	/// </summary>
	private void OnFollowLeaderAutoMoveCollision(AutoMoveTowards autoMoveTowards, AutoMoveTowards.MovementEvent movementEvent, Collision other, GameObject gameObject) {
		if (debug) Debug.Log("Enemy " + this.gameObject.name + ": Collision automove detected: Enemy '" + gameObject.name + "' with object '" + other.gameObject.name + "'");
		autoMoveTowards.DoAbort();
		if (leader) {
			SetLeader(null);
			status = Status.confuse;
			StopCoroutine("ResetConfuseStatus");
			// Confuse lasts the base time plus up to a tenth more; with the default of 3, that is
			// 3–3.3 s.
			StartCoroutine(ResetConfuseStatus(resetStatusTimes.confuseBecauseUnreachable + Random.Range(0f, (resetStatusTimes.confuseBecauseUnreachable / 10f))));
		}
	}
	
	private void OnFollowLeaderAutoMoveUnreachable(AutoMoveTowards autoMoveTowards, AutoMoveTowards.MovementEvent movementEvent) {
		if (leader != null) {
			if (debug) Debug.Log("Enemy " + this.gameObject.name + ": I cannot follow my leader " + leader.gameObject.name + ". Destination unreachable");
			autoMoveTowards.DoAbort();
			SetLeader(null);
			status = Status.confuse;
			StopCoroutine("ResetConfuseStatus");
			StartCoroutine(ResetConfuseStatus(resetStatusTimes.confuseBecauseUnreachable + Random.Range(0f, (resetStatusTimes.confuseBecauseUnreachable/10f))));
		}
	}

	/// <summary>
	/// Called when Character reports a kill. The leader is dropped without a status check, then the
	/// status is set to dead and the die events run.
	/// </summary>
	public void OnCharacterHealthKill(Character.HealthDecrementOperation operation) {
		SetLeader(null, false);
		status = Status.dead;
		OnDieEvents.Invoke();
	}


	public enum Status {
		/// <summary>
		/// The integer values are sent to animators, so any=0 through confuse=7. None is 99, which
		/// stays outside that range.
		/// </summary>
		any, dead, patrolling, guarding, waiting, followingLeader, lost, confuse, none = 99
	}

}
