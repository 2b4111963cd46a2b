/*
 * Fires pooled projectiles from shootPoint for an Enemy, either on demand or on a timer. Timing
 * rests on shootTime: FixedUpdate fires once more than autoShootRate seconds have passed since it,
 * each shot stamps it with the current time, and pushing it forward creates a reload pause after
 * every autoWaitNumberOfShoots automatic shots. With onlyShootInRange, auto-fire starts on target
 * acquisition and stops on target loss instead of starting in Start. Methods ending in All repeat
 * an action on every EnemyShootProjectiles on the same GameObject, so several guns act together.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent (typeof (Enemy))]
public class EnemyShootProjectiles : CharacterBehaviour {
	
	public bool shootingEnabled = true;
	public bool disableMovement = true;
	public bool autoStart = true;
	public bool onlyShootInRange = false;

	public Transform shootPoint;
	
	public float autoShootRate = 2;
	public float autoShootOffset = 0.5f;
	
	[Header("AutoShoot")]
	protected bool autoShootStarted = false;
	
	[Header("AutoWait for AutoShoots (Reload simulation)")] 
	public int autoWaitNumberOfShoots = 3;
	public float autoWaitTime = 2;
	/// <summary>
	/// Counts successful automatic shots since the last reload pause.
	/// </summary>
	protected int numberOfAutoShoots = 0;
	
	[Header("Projectile")]
	public Projectile prefabProjectileObject;
	[Range(0f, 200f)] public float projectileForce = 50;
	[Range(0f, 30f)] public float projectileLife = 5;
	[Range(0f, 500f)] public float projectileGravity = 0;
	 	
	/// <summary>
	/// Projectiles stay in this list for reuse; an inactive one is free to fire. The pool is filled
	/// lazily on the first shot.
	/// </summary>
	protected List<Projectile> projectiles = new List<Projectile>();
	protected bool poolInitialized = false;
	public int poolSize = 3;
	
	public Character.HealthDecrementType damageType = Character.HealthDecrementType.hit;
	public int damageAmount = 1;

	public bool triggerManualShoot = false;

	public UnityEvent OnShootEvents;
	
	/// <summary>
	/// Infinity means auto-fire never triggers, because the FixedUpdate comparison can never be
	/// true.
	/// </summary>
	protected float shootTime = Mathf.Infinity;
	
	void Update() {
		if( triggerManualShoot ) {
			this.Shoot();
			// Reset after one shot so the inspector toggle acts as a single trigger.
			triggerManualShoot = false;
		}
	}
	
	void FixedUpdate() {
		// True when shootTime < now - autoShootRate, that is, more than autoShootRate seconds
		// after shootTime.
		if( autoShootStarted && autoShootRate > 0 && shootTime < Time.time - autoShootRate ) {
			AutoShoot();
		}
	}
	
	// Use this for initialization
	public void Start () {
		if( disableMovement ) { 
			DisableMovement();
			MakeKinematic();
		}
		
		// Lifetimes outside (0, 100] fall back to 5 seconds.
		if( projectileLife <= 0 || projectileLife > 100 ) { 
			projectileLife = 5;
		}
	
		if( prefabProjectileObject == null ) {
			Debug.LogWarning("Projectile object not set");
			// A disabled component gets no Update or FixedUpdate calls, and InitializePool refuses
			// to build the pool while disabled, so direct Shoot calls return false.
			this.enabled = false;
			return;
		}
		if( shootPoint == null ) {
			Debug.LogWarning("Shooting point not set");
			// Returning here skips the auto start below.
			return;
		}
		
		if( autoStart ) {
			if( !onlyShootInRange ) {
				DoAutoStart();
			}
		}
	}
	
	public void OnTargetAcquired() {
		if( autoStart ) {
			if( onlyShootInRange ) {
				DoAutoStart();
			}
		}	
	}
	
	public void OnTargetLost() {
		if( autoStart ) {
			if( autoShootStarted ) {
				if( onlyShootInRange ) {
					// Only the flag is cleared; DoAutoStart sets a new shootTime when the target
					// returns.
					autoShootStarted = false;
				}
			}
		}
	}
	
	public void OnTargetAcquiredAll() {
		EnemyShootProjectiles[] autoShootProjectiles = this.gameObject.GetComponents<EnemyShootProjectiles>();
		foreach( EnemyShootProjectiles gun in autoShootProjectiles ) {
			gun.OnTargetAcquired();
		}
	}

	public void OnTargetLostAll() {
		EnemyShootProjectiles[] autoShootProjectiles = this.gameObject.GetComponents<EnemyShootProjectiles>();
		foreach( EnemyShootProjectiles gun in autoShootProjectiles ) {
			gun .OnTargetLost();
		}
	}

	public void DoAutoStart() {
		
		if( !autoShootStarted && autoShootRate > 0 ) {
			autoShootStarted = true;
		
			// Schedules the first shot autoShootOffset seconds from now: with rate 2 and offset
			// 0.5 at time 10, shootTime is 8.5 and FixedUpdate fires once time exceeds 10.5.
			shootTime = Time.time - autoShootRate + autoShootOffset; 
		}
	}
	
	public void DoAutoStartAll() {
		EnemyShootProjectiles[] autoShootProjectiles = this.gameObject.GetComponents<EnemyShootProjectiles>();
		foreach( EnemyShootProjectiles gun in autoShootProjectiles ) {
			gun.DoAutoStart();
		}
	}

	public void DoAutoStop() {
		if( autoShootStarted ) {
			shootTime = Mathf.Infinity;
			autoShootStarted = false;
		}
	}
	
	public void StopAllAndRemoveProjectiles() {
		DoAutoStopAll();
		RemoveProjectilesAll();
	}
	
	public void RemoveProjectilesAll() {
		EnemyShootProjectiles[] autoShootProjectiles = this.GetComponents<EnemyShootProjectiles>();
		foreach( EnemyShootProjectiles gun in autoShootProjectiles ) {
			gun.RemoveProjectiles();
		}
	}
	
	public void RemoveProjectiles() {
		foreach( Projectile projectile in projectiles ) {
			
			if( projectile != null ) {
				// Destroyed entries stay in the list and the pool stays marked initialized, so it
				// is not rebuilt and later Shoot calls find no projectile and return false.
				GameObject.DestroyImmediate( projectile.gameObject );
			}
		}
	}
	
	public void OnCharacterHealthKill( Character.HealthDecrementOperation operation ) {
		StopAllAndRemoveProjectiles();
	}

	public void DoAutoStopAll() {
		EnemyShootProjectiles[] autoShootProjectiles = this.gameObject.GetComponents<EnemyShootProjectiles>();
		foreach( EnemyShootProjectiles gun in autoShootProjectiles ) {
			gun.DoAutoStop();
		}
	}	

	protected void InitializePool() {
		// While the component is inactive the flag stays false, so a later call can still build
		// the pool.
		if( poolInitialized || !isActiveAndEnabled ) { 
			return;
		}
		poolInitialized = true;
		for( int n = 0 ; n < this.poolSize ; n++ ) {
			Projectile projectile = GameObject.Instantiate( prefabProjectileObject, shootPoint.transform.position, shootPoint.transform.rotation );
			projectile.gameObject.name = this.gameObject.name+"-proj-"+n;
			projectile.gameObject.SetActive( false );
			projectiles.Add( projectile );
		}
	}	

	protected void AutoShoot() {
		bool shoot = false;
		if( shootingEnabled ) {
			if( onlyShootInRange ) {
				if( character.enemy.GetLeader() != null ) {
					shoot = true;
				} else {
					// With no leader, the next attempt is postponed by only autoShootOffset
					// seconds instead of a full interval.
					shootTime = Time.time - autoShootRate + autoShootOffset;
				}
			} else {
				shoot = true;
			}
		}

		if( shoot ) {
			if( Shoot() ) {
			 	numberOfAutoShoots++;
			 	// After the configured count, shootTime moves autoWaitTime into the future, so the
			 	// next shot comes autoWaitTime + autoShootRate seconds later (2 + 2 = 4 s with the
			 	// defaults). A count of 0 or less never matches, so there is no pause.
			 	if( numberOfAutoShoots == autoWaitNumberOfShoots && autoWaitNumberOfShoots > 0) {
			 		shootTime = Time.time + autoWaitTime;
			 		numberOfAutoShoots = 0;
			 	}
			}
		}
		
	}	

	protected Projectile GetDeadProjectile() {

		if( !shootingEnabled ) { 
			return null;
		}
		InitializePool();
		Projectile projectile = null;
		// Takes the first inactive projectile; when all poolSize projectiles are in flight the
		// result is null and the shot is skipped.
		foreach( Projectile proj in projectiles ) {
			if( proj != null && !proj.gameObject.activeInHierarchy ) {
				projectile = proj;
				break;
			}
		}
		return projectile;
	}

	public void DoShootAll() {
		EnemyShootProjectiles[] autoShootProjectiles = this.gameObject.GetComponents<EnemyShootProjectiles>();
		foreach( EnemyShootProjectiles gun in autoShootProjectiles ) {
			gun.DoShoot();
		}
	}
	
	public void DoShoot() {
		this.Shoot();
	}
	
	public bool Shoot() {
		
		if( !shootingEnabled ) { 
			return false;
		}
		
		if( character == null || !character.isAlive() ) {
			return false;
		}
		
		if( character.movement.groundTile == null ) { 
			return false;
		}
		
		Projectile projectile = GetDeadProjectile();
		
		if( projectile != null ) {
			OnShootEvents.Invoke();
			
			// Stamping the time here makes manual shots also delay the next automatic one.
			shootTime = Time.time;
			// Position and rotation are reset before activation so the reused projectile starts at
			// the muzzle.
			projectile.transform.position = shootPoint.transform.position;
			projectile.transform.rotation = shootPoint.transform.rotation;
			projectile.gameObject.SetActive( true );   
			// The launch vector is shootPoint's local forward scaled by projectileForce and
			// converted to world space, including the transform's scale.
			projectile.Shoot("proj-"+character.uid, this, character, shootPoint.transform.TransformVector(Vector3.forward * projectileForce) );
			
			if( character.audioShoot != null ) { 
				character.audioShoot.Play();
			}
			
			if( character.isEnemy() ) {
				character.enemy.OnTriggerShoot();
			}
			return true;
		}

		return false;
	}
	
	public void OnDrawGizmosSelected() {
		if( shootPoint != null ) {
		
			Gizmos.color = Color.red;
			// Draws a sphere at the muzzle, then the launch vector plus four offset lines that
			// narrow toward its end, showing direction and magnitude.
			Gizmos.DrawSphere( shootPoint.position, 2 );
		
			Vector3 vect = shootPoint.transform.TransformVector(Vector3.forward * projectileForce);
			
			Gizmos.DrawLine( shootPoint.position + Vector3.forward * 2, shootPoint.position + vect + Vector3.forward * 1 );
			
			Gizmos.DrawLine( shootPoint.position + Vector3.back * 2, shootPoint.position + vect + Vector3.back * 1);
		
			Gizmos.DrawLine( shootPoint.position, shootPoint.position + vect);
			
			Gizmos.DrawLine( shootPoint.position + Vector3.up * 2, shootPoint.position + vect + Vector3.up * 1 );
			
			Gizmos.DrawLine( shootPoint.position + Vector3.down * 2, shootPoint.position + vect + Vector3.down * 1);
		}
	}
}
