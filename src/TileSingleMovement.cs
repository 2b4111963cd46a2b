/*
 * Moves a ground tile by one leg each time it is triggered, alternating between its origin and the
 * position offset by positiveDisplacement. MoveToDestination starts a leg and negates the
 * displacement at once, so the next call returns. Update consumes the inspector trigger and
 * interpolates the running leg in world space, carrying related ground tiles and refreshing
 * character positions. On arrival it fires the event for the current direction and flips
 * isPositive; canBeTriggered, cleared by MoveToDestinationAndDeactivate, blocks any further legs.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof (GroundTile))]
public class TileSingleMovement : MonoBehaviour {

	protected Transform targetTransform;
	
	protected GroundTile groundTile;

	protected Vector3? displacementDestination = null;

	public UnityEvent OnDestinationPositiveReachedEvents;
	public UnityEvent OnDestinationNegativeReachedEvents;
	public UnityEvent OnStartPositiveEvents;
	public UnityEvent OnStartNegativeEvents;

	/// <summary>
	/// Read by Update and cleared even when the leg cannot start, so a trigger set during a running
	/// leg is dropped.
	/// </summary>
	public bool triggerMovement;

	protected Vector3 startPosition;
	protected float startMovementTime;
	[HideInInspector]
	public bool canBeTriggered = true;

	/// <summary>
	/// Selects the unscaled clock in GetTime so the tile keeps moving while the time scale is zero.
	/// </summary>
	public bool unscaledTime;
	public bool smoothStep = true;

	public float displacementTime = 1f;
	public Vector3 positiveDisplacement = new Vector3(0f, 0f, 0f);

	/// <summary>
	/// True while the next MoveToDestination leg goes in the positive direction.
	/// </summary>
	private bool isPositive = true;

	protected bool destinationReached = true;

	/// <summary>
	/// Moves to a world position without negating the displacement or marking related tiles as
	/// moving; the direction still flips on arrival.
	/// </summary>
	public void MoveToCustomDestination(Vector3 worldDestination) {

		// Related tiles are not flagged here, yet UpdateConstantMovement still shifts them by each
		// frame's step and clears their flag on arrival.
		if(this.destinationReached && this.canBeTriggered) {

			this.destinationReached = false;
			this.displacementDestination = worldDestination;
			this.startMovementTime = this.GetTime();
			this.startPosition = this.targetTransform.position;

			this.groundTile.isMoving = true;

			this.OnStartPositiveEvents.Invoke();

		}

	}

	public void MoveToOrigin() {
		// Acts only when isPositive is false, so a leg is started only when the next one heads
		// back.
		if(!this.isPositive) {
			this.MoveToDestination();
		}
	}

	public void MoveToPositive() {
		if(this.isPositive) {
			this.MoveToDestination();
		}
	}

	public void MoveToDestination() {

		if(this.destinationReached && this.canBeTriggered) {

			this.destinationReached = false;
			// Example: positiveDisplacement (0,5,0) at y 0 sends this leg to y 5 and leaves
			// (0,-5,0), so the next call returns to y 0.
			this.displacementDestination = this.targetTransform.position + this.positiveDisplacement;
			this.groundTile.isMoving = true;
			this.startMovementTime = this.GetTime();
			this.startPosition = this.targetTransform.position;
			
			/* Invert displacement */
			this.positiveDisplacement = -this.positiveDisplacement;
			
			foreach(GroundTile groundTile in this.groundTile.relatedGroundTiles) {
				groundTile.isMoving = true;
			}

			/* Trigger events depending on direction */
			if(this.isPositive) {
				this.OnStartPositiveEvents.Invoke();
			}
			else {
				this.OnStartNegativeEvents.Invoke();
			}

		}

	}

	public void MoveToDestinationAndDeactivate() {
		if(this.destinationReached) {
			this.MoveToDestination();
			// Cleared after the leg is started, so this leg still runs to completion while every
			// later request is refused.
			this.canBeTriggered = false;
		}
	}

	protected float GetTime() {
	
		return this.unscaledTime ? Time.unscaledTime : Time.time;
	
	}
	
	private void UpdateConstantMovement() {

		if(this.displacementDestination!=null) {

			float displacementTranspose = 1;
			if(this.displacementTime>0) {
				displacementTranspose = ((this.GetTime() - this.startMovementTime)/this.displacementTime);
			}
			if(displacementTranspose>1) {
				displacementTranspose = 1;
			}

			if(this.smoothStep) {
				displacementTranspose = Mathf.SmoothStep(0f, 1f, displacementTranspose);
			}

			Vector3 newPosition = Vector3.Lerp(this.startPosition, (Vector3)this.displacementDestination, displacementTranspose);
			
			/* we need to check this before we set the new position */
			Vector3 tileOffsetDistance = newPosition - this.targetTransform.position;

			// The related tiles receive the same world-space step the target just took.
			this.targetTransform.position = newPosition;
			foreach(GroundTile groundTile in this.groundTile.relatedGroundTiles) {
				groundTile.transform.position = groundTile.transform.position + tileOffsetDistance;
			}

			/* compleated to destination */
			if(displacementTranspose>=1) {

				this.displacementDestination = null;
				this.destinationReached = true;

				foreach(GroundTile groundTile in this.groundTile.relatedGroundTiles) {
					groundTile.UpdateCharacterPosition();
					groundTile.isMoving = false;
				}

				this.groundTile.UpdateCharacterPosition();
				this.groundTile.isMoving = false;

				/* Trigger events depending on direction */
				if(this.isPositive) {
					// isPositive still names the leg just finished; it flips only after the event.
					this.OnDestinationPositiveReachedEvents.Invoke();
				}
				else {
					this.OnDestinationNegativeReachedEvents.Invoke();
				}

				/* Flip direction */
				this.isPositive = !this.isPositive;

			}
			else {

				foreach(GroundTile groundTile in this.groundTile.relatedGroundTiles) {
					groundTile.UpdateCharacterPosition();
				}

				this.groundTile.UpdateCharacterPosition();

			}
		}

	}

	void Start() {

		if(!this.isActiveAndEnabled) {
			return;
		}

		this.groundTile = GetComponent<GroundTile>();

		if(this.targetTransform==null) {
			this.targetTransform = this.transform;
		}

	}

	void Update() {

		if(this.triggerMovement) {
			this.MoveToDestination();
			this.triggerMovement = false;
		}

		/* Update smooth movement between source and destination */
		this.UpdateConstantMovement();

	}

	void OnDrawGizmos() {

		Vector3 source;
		Vector3 destination;

		if(this.targetTransform==null) {
			source = this.transform.position;
			destination = this.transform.position;
		}
		else {
			source = this.targetTransform.position;
			destination = this.targetTransform.position;
		}

		destination = destination + this.positiveDisplacement;

		Gizmos.color = Color.gray;
		Gizmos.DrawSphere(source, 1f);
		Gizmos.DrawLine(source, destination);
		Gizmos.DrawSphere(destination, 2f);
	
	}

}
