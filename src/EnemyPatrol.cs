/*
 * Moves an Enemy through a list of ground-tile waypoints. FixedUpdate either hands the movement
 * script an AutoMoveTowards toward the current waypoint's tile or, once that tile reports the
 * enemy's character standing on it, fires the reached events and advances, optionally after a wait
 * scheduled with Invoke. OnStatusChange starts patrol at the nearest waypoint when the status
 * becomes patrolling and parks the index at -1 otherwise; an unreachable destination also falls
 * back to the nearest waypoint. Advancing runs forward and wraps to the start, or reverses at
 * either end when boomerang is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class EnemyPatrol : MonoBehaviour {
	
	[System.Serializable]
	public class Waypoint {
		/// <summary>
		/// Arrival is detected by this tile's currentCharacter rather than by distance.
		/// </summary>
		public GroundTile groundTile;
		/// <summary>
		/// Seconds spent on the tile before advancing; zero or less advances in the same physics
		/// step.
		/// </summary>
		public float waitTime;
	}
	
	protected Enemy enemy;
	
	public bool debugGizmo = true;
	public bool debug = false;
	
	/// <summary>
	/// -1 means no active waypoint, which makes FixedUpdate skip all steering.
	/// </summary>
	public int currentWaypointIdx = -1;
	
	public bool boomerang = false;
	
	public List<Waypoint> groundTileWaypoints;
	public UnityEvent OnWaypointReachedEvents;
	public UnityEvent OnGoToWaypointEvents;

	/// <summary>
	/// True between arrival and the possibly delayed call to FindAndSetNextWaypoint, so no movement
	/// requests are made during the wait.
	/// </summary>
	protected bool waitingInWaypoint = false;
	/// <summary>
	/// +1 walks the list upward and -1 downward; it is only flipped in boomerang mode.
	/// </summary>
	protected int positiveDirection = +1;
	
	void Awake() {
		enemy = this.GetComponent<Enemy>();
	}
	
	// Use this for initialization
	void Start () {	
		 
	}
	
	public Waypoint GetCurrentWaypoint() {
		// Returns null for -1, a null or empty list, or an index past the end, for example after
		// the list shrinks.
		if( currentWaypointIdx >= 0 && groundTileWaypoints != null && groundTileWaypoints.Count > 0 && groundTileWaypoints.Count > currentWaypointIdx ) {
			return groundTileWaypoints[currentWaypointIdx];
		}
		return null;
	}
	
	void FixedUpdate() {
		if( !this.isActiveAndEnabled ) { return; }
		
		if( !waitingInWaypoint && currentWaypointIdx != -1 ) {
			Waypoint currentWaypoint = GetCurrentWaypoint();
			
			if( currentWaypoint != null && currentWaypoint.groundTile != null && currentWaypoint.groundTile.groundPosition != null && currentWaypoint.groundTile.gameObject.activeInHierarchy == true ) { // Move towards the waypoint
				Vector3 position = currentWaypoint.groundTile.groundPosition.position;
				
				if( currentWaypoint.groundTile.currentCharacter == enemy.myCharacter ) { // arrived to the waypoint
					
					this.OnWaypointReachedEvents.Invoke();
					 
					if( debug && enemy.myMovementScript != null ) {
						Debug.Log("Enemy "+this.gameObject.name+": Waypoint #"+currentWaypointIdx+" reached "+(enemy.myMovementScript.GetAutoMoveTowards() != null ? enemy.myMovementScript.GetAutoMoveTowards().destination : this.gameObject.transform.position) );
					}
					// Dropping the movement goal ends the move to this tile; the waiting flag then
					// keeps later FixedUpdate calls out of this branch until the next waypoint is
					// chosen.
					enemy.myMovementScript.SetAutoMoveTowards( null );
					waitingInWaypoint = true;
					
					if( currentWaypoint.waitTime > 0 ) {
						if( debug ) {	
							Debug.Log("Enemy "+this.gameObject.name+": Waypoint #"+this.currentWaypointIdx+" waiting for "+currentWaypoint.waitTime+"s prior advancing to the next one...");
						}
						// Called by name, so renaming FindAndSetNextWaypoint breaks the delayed
						// advance without a compile error.
						this.Invoke("FindAndSetNextWaypoint",currentWaypoint.waitTime);
					} else {
						FindAndSetNextWaypoint();
					}
					
				} else if( !enemy.myMovementScript.isMoving ) { 
					//Force waypoint 
					if( enemy.myMovementScript.GetAutoMoveTowards() == null ) {
						if( debug ) {
							Debug.Log("Enemy "+this.gameObject.name+": Setting automove towards waypoint #"+this.currentWaypointIdx+": "+position );
						}
						
						List<Vector3> alternativePositions = new List<Vector3>();
						
						AutoMoveTowards autoMoveTowards = new AutoMoveTowards( position, alternativePositions );
						autoMoveTowards.OnUnreachable = OnAutoMoveUnreachable;
						enemy.myMovementScript.SetAutoMoveTowards( autoMoveTowards );
	
					}				
				}
			} else {
				// A missing or inactive waypoint tile clears any movement goal, so the enemy
				// stands still while the index still points at that waypoint.
				enemy.myMovementScript.SetAutoMoveTowards( null );
			}
		}
	}
	
	protected void OnAutoMoveUnreachable( AutoMoveTowards autoMoveTowards, AutoMoveTowards.MovementEvent movementEvent ) {
		if( debug ) {
			Debug.Log("Enemy "+this.gameObject.name+": I cannot patrol towards my waypoint "+autoMoveTowards.destination+" Destination unreachable");
		}
		autoMoveTowards.DoAbort();
		// Switches to the nearest waypoint by straight-line distance, which can be the same one
		// that just failed.
		FindAndSetNearestWaypoint();
	}
	
	public void OnStatusChange( Enemy.Status oldStatus, Enemy.Status status ) {
		if( status == Enemy.Status.patrolling ) {
			FindAndSetNearestWaypoint();
		} else {
			 // Index -1 stops steering; a wait already scheduled with Invoke can still fire, but
			 // FindAndSetNextWaypoint then only clears the waiting flag because the status is not
			 // patrolling.
			 currentWaypointIdx = -1;
		}
	}
	
	protected float GetDistanceToWaypoint( Waypoint waypoint ) {
		return (Vector3.Distance( this.transform.position, waypoint.groundTile.groundPosition.position));
	}
	
	protected int FindAndSetNextWaypoint() {
		waitingInWaypoint = false;
		
		if( enemy.status == Enemy.Status.patrolling ) {
			
			
			if( debug ) { 
				Debug.Log("Enemy "+this.gameObject.name+": Advancing to the next waypoint if available...");
			}
			
			int newWaypointIdx = -1;
			
			// Example with three waypoints at index 2 moving forward: boomerang flips the
			// direction and picks 1, otherwise it wraps to 0. From index -1 moving forward it
			// picks 0.
			if( positiveDirection > 0 ) {
				if( currentWaypointIdx < groundTileWaypoints.Count - 1 ) {
					newWaypointIdx = currentWaypointIdx + 1;
				} else {
					if( boomerang && groundTileWaypoints.Count > 1 ) {
						positiveDirection = -positiveDirection;
						newWaypointIdx = currentWaypointIdx - 1;
					} else {
						newWaypointIdx = 0;
					}
				}
			} else {
				if( currentWaypointIdx > 0 ) {
					newWaypointIdx = currentWaypointIdx - 1;
				} else {
					if( boomerang && groundTileWaypoints.Count > 1 ) {
						positiveDirection = -positiveDirection;
						newWaypointIdx = currentWaypointIdx + 1;
					} else {
						newWaypointIdx = groundTileWaypoints.Count - 1;
					}
				}
			}
			
			enemy.myMovementScript.SetAutoMoveTowards( null );
			
			// With a single waypoint the new index equals the current one, since boomerang needs
			// more than one entry, so the index becomes -1 and patrol stops after reaching it.
			if( newWaypointIdx != currentWaypointIdx ) {
				currentWaypointIdx = newWaypointIdx;
			} else {
				currentWaypointIdx = -1;
			}
			
			if( currentWaypointIdx == -1) {
				if( debug ) { 
				 	Debug.Log("Enemy "+this.gameObject.name+": Unable to advance to the next waypoint: None found...");
				}
			} else {
				this.OnGoToWaypointEvents.Invoke();
			}
			
			return currentWaypointIdx;
		}
		return -1;
	}
	
	protected int FindAndSetNearestWaypoint() {
		int index = FindNearestWaypoint();
		
		if( index != -1 ) {
			currentWaypointIdx = index;
			// Clearing the goal lets FixedUpdate build a fresh AutoMoveTowards toward the new
			// waypoint on its next idle step.
			enemy.myMovementScript.SetAutoMoveTowards( null );
		}
		return index;
	}
	
	protected int FindNearestWaypoint() {
		float minimumDistance = Mathf.Infinity; 
		int minDistanceWaypointIndex = -1;
		
		int idx = 0;
		
		if( groundTileWaypoints == null || groundTileWaypoints.Count == 0 ) {
			return minDistanceWaypointIndex;
		}
		 
		foreach( Waypoint waypoint in groundTileWaypoints ) {
			// Null tiles are skipped but idx still advances, so the result stays a valid list
			// index; strict less-than keeps the earliest waypoint on ties.
			if( waypoint.groundTile != null ) {
				float distanceToWaypoint = GetDistanceToWaypoint( waypoint );
			
				if( distanceToWaypoint < minimumDistance ) {
					minDistanceWaypointIndex = idx;
					minimumDistance = distanceToWaypoint;
				}
			}
			idx++;
		}
		
		return minDistanceWaypointIndex;
	}
}
