/*
 * Moves a ground tile back and forth along positiveDisplacement. FixedUpdate runs a repeating
 * timer that starts a new leg from the tile's current local position when it is at rest and its
 * wait is over. Update interpolates the running leg, carries the related ground tiles by the same
 * offset and refreshes character positions on all of them. On arrival it fires the event for the
 * current direction, negates the displacement, flips the direction and waits waitOnDestination
 * seconds before the timer may start the next leg.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof (GroundTile))]
public class TileConstantMovement : MonoBehaviour {

	protected Transform targetTransform;
	
	protected GroundTile groundTile;

	protected Vector3? displacementDestination = null;

	/// <summary>
	/// Time.time before which no new leg can start; set on arrival from waitOnDestination.
	/// </summary>
	protected float waitUntil = 0;

	public UnityEvent OnDestinationPositiveReachedEvents;
	public UnityEvent OnDestinationNegativeReachedEvents;

	protected Vector3 startPosition;
	protected float startMovementTime;

	/// <summary>
	/// Pause only stops the timer from starting legs; a leg already under way still finishes in
	/// Update.
	/// </summary>
	public bool paused;
	public bool smoothStep = true;

	public float displacementTimerSeconds = 0.5f;
	public float displacementOffsetSeconds = 0.5f;
	public float displacementTime = 1f;
	public Vector3 positiveDisplacement = new Vector3(0f, 0f, 0f);
	public float waitOnDestination = 0.5f;

	protected bool destinationReached = true;

	private bool isPositive = true;
	private float timerTime = Mathf.NegativeInfinity;

	public void Pause() {
		this.paused = true;
	}

	public void Play() {
		this.paused = false;
	}

	private void DoApplyConstantMovement() {
		
		if(this.waitUntil<=Time.time && this.destinationReached) {

			this.destinationReached = false;
			// The destination is taken from the current position, so once the displacement is
			// negated on arrival the next leg returns by the same distance.
			this.displacementDestination = this.targetTransform.localPosition + this.positiveDisplacement;
			this.startMovementTime = Time.time;
			this.startPosition = this.targetTransform.localPosition;

			this.groundTile.isMoving = true;
			foreach(GroundTile groundTile in this.groundTile.relatedGroundTiles) {
				groundTile.isMoving = true;
			}

		}

	}
	private void UpdateConstantMovement() {

		if(this.displacementDestination!=null) {

			float displacementTranspose = 1;
			if(this.displacementTime>0) {
				displacementTranspose = ((Time.time - this.startMovementTime)/this.displacementTime);
			}
			if(displacementTranspose>1) {
				displacementTranspose = 1;
			}

			if(this.smoothStep) {
				// SmoothStep eases the start and end; with displacementTime 2 and 0.5 seconds
				// elapsed, raw progress 0.25 becomes 0.15625.
				displacementTranspose = Mathf.SmoothStep(0f, 1f, displacementTranspose);
			}

			Vector3 newPosition = Vector3.Lerp(this.startPosition, (Vector3)this.displacementDestination, displacementTranspose);

			/* we need to check this before we set the new position */
			Vector3 tileOffsetDistance = newPosition - this.targetTransform.localPosition;

			// The offset is in the target's local space and is added to each related tile's own
			// localPosition, moving them in step with the target.
			this.targetTransform.localPosition = newPosition;
			foreach(GroundTile groundTile in this.groundTile.relatedGroundTiles) {
				groundTile.transform.localPosition = groundTile.transform.localPosition + tileOffsetDistance;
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
					this.OnDestinationPositiveReachedEvents.Invoke();
				}
				else {
					this.OnDestinationNegativeReachedEvents.Invoke();
				}

				/* Invert displacement */
				this.positiveDisplacement = -this.positiveDisplacement;

				/* Flip direction */
				this.isPositive = !this.isPositive;

				this.waitUntil = Time.time + this.waitOnDestination;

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

		/* Update smooth movement between source and destination */
		this.UpdateConstantMovement();

	}

	void FixedUpdate() {
		
		if(!this.paused && this.waitUntil<=Time.time) {
		
			// With displacementTimerSeconds at zero or below, no leg ever starts.
			if(this.displacementTimerSeconds>0) {

				if(this.timerTime==Mathf.NegativeInfinity) {
					this.timerTime = Time.time + this.displacementOffsetSeconds;
				}

				// Example with offset 0.5 and timer 0.5: a first step at Time.time 0 sets
				// timerTime to 0.5, the first attempt comes after 1.0 and later ones about every
				// 0.5 seconds; an attempt during a running leg starts nothing but still resets the
				// timer.
				if(this.timerTime<(Time.time - this.displacementTimerSeconds)) {

					this.timerTime = Time.time;

					this.DoApplyConstantMovement();
				}
			}

		}
		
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

		Gizmos.color = Color.cyan;
		Gizmos.DrawSphere(source, 1f);
		Gizmos.DrawLine(source, destination);
		Gizmos.DrawSphere(destination, 2f);
	
	}

}
