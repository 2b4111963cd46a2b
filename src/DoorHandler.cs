/*
 * Animates a door by moving and rotating its blade transforms between closed and open poses over
 * transitionDuration seconds. Open and Close record each blade's current local pose and the offset
 * to apply, fire the start event and audio, and start a timer. FixedUpdate then drives
 * DoTransition, which interpolates the blades, flags completion, and on the following step commits
 * the new status and fires the complete event. A new Open or Close is ignored until the running
 * one has been committed.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class DoorHandler : MonoBehaviour {

	public enum Status {
		closed = 0,
		opened = 1,
	};

	/// <summary>
	/// Committed state; it changes only when DoTransition commits a finished move, so it still
	/// holds the old value while the blades travel.
	/// </summary>
	public Status status;
	[HideInInspector] public Status statusTransitionTo = Status.opened;
	
	protected bool movementCompleted = false;
	/// <summary>
	/// Time.time at which the running move began; negative infinity means no move is running, and
	/// Open and Close refuse to start while it holds any other value.
	/// </summary>
	protected float movementStarted = Mathf.NegativeInfinity;

	[System.Serializable]
	public class Blade {
		public Transform target;
		public Vector3 openTranslate;
		public Vector3 closeTranslate;
		public Vector3 openRotate;
		public Vector3 closeRotate;
		[HideInInspector] public Vector3 startPosition;
		[HideInInspector] public Vector3 startRotation;
		[HideInInspector] public Vector3 targetPosition;
		[HideInInspector] public Vector3 targetRotation;
	} public Blade[] blades;

	public float transitionDuration = 1f;

	public UnityEvent OnOpenStart;
	public UnityEvent OnOpenComplete;
	public UnityEvent OnCloseStart;
	public UnityEvent OnCloseComplete;

	public string OnOpenAudio;
	public string OnCloseAudio;
	
	[Header("Debug --------------")]
	public bool debug = false;
	public bool triggerOpen = false;
	public bool triggerClose = false;
	public bool instant = false;

	void Start () {
		// A door authored as open is set to closed, opened instantly with no audio and snapped to
		// its open pose; OnOpenStart fires here, while the opened status and OnOpenComplete come
		// on the first FixedUpdate, since completion is committed one step later.
		if(this.status==Status.opened) {
			this.instant = true;
			this.status = Status.closed;
			this.Open();
			this.DoTransition(true);
			this.instant = false;
		}
	}
	
	void FixedUpdate () {
		
		this.DoTransition(this.instant);

	}

	private void DoTransition(bool instant = false) {

		// Only one branch runs per call, so an inspector trigger, the completion commit and the
		// blade interpolation each take their own physics step.
		if(this.triggerOpen) {
			this.triggerOpen = false;
			this.Open();
		}
		else if(this.triggerClose) {
			this.triggerClose = false;
			this.Close();
		}
		else if(this.movementCompleted) {
			// The timer is reset before the complete events fire, so a listener can start the
			// opposite move straight away.
			this.movementStarted = Mathf.NegativeInfinity;
			this.status = this.statusTransitionTo;
			if(this.status==Status.opened) {
				if(this.debug) {
					Debug.Log("Door " + this.gameObject.name + ": OPEN COMPLETE!");
				}
				this.DoOnOpenComplete();
			}
			else if(this.status==Status.closed) {
				if(this.debug) {
					Debug.Log("Door " + this.gameObject.name + ": CLOSE COMPLETE!");
				}
				this.DoOnCloseComplete();
			}
			this.movementCompleted = false;
		}
		else if(this.movementStarted!=Mathf.NegativeInfinity) {

			float transpose = 1;
			// Instant moves and a zero or negative duration keep progress at 1 and finish in one
			// step; otherwise a 2 second move started at Time.time 10 gives 0.5 at Time.time 11,
			// and the blades are halfway.
			if(!instant && this.transitionDuration>0) {
				// Progress 0..1 over transitionDuration; past 1 Lerp and Slerp clamp, so blades stay
				// at the target.
				transpose = ((Time.time - this.movementStarted)/this.transitionDuration);
			}

			foreach(Blade blade in this.blades) {

				blade.target.localPosition = Vector3.Lerp(blade.startPosition, (blade.startPosition + blade.targetPosition), transpose);
				// Slerp takes the shorter arc between the two orientations, so a rotation offset
				// beyond 180 degrees on an axis turns the other way to reach the same end
				// orientation.
				blade.target.localRotation = Quaternion.Slerp(Quaternion.Euler(blade.startRotation), Quaternion.Euler(blade.startRotation + blade.targetRotation), transpose);

			}

			// Only flags the finish; the completion branch commits it on the next call.
			if(transpose>=1 || transitionDuration==0) {
				this.movementCompleted = true;
			}

		}

	}
	
	private void DoOnOpenComplete() {
		this.OnOpenComplete.Invoke();
	}
	
	private void DoOnCloseComplete() {
		this.OnCloseComplete.Invoke();
	}

	public void Toggle() {
		// Decides by the committed status; while a move is running both Open and Close do nothing.
		if(this.status==Status.opened) {
			this.Close();
		}
		else if(this.status==Status.closed) {
			this.Open();
		}
	}
	
	public void Open() {

		if(this.status==Status.closed && this.movementStarted==Mathf.NegativeInfinity) {
			
			if(this.debug) {
				Debug.Log("Door " + this.gameObject.name + ": OPEN");
			}

			/* Call open properties and events */
			this.OnOpenStart.Invoke();
			// The sound is played by name through the game manager and skipped for instant moves,
			// though OnOpenStart above has already fired.
			if(!instant && OnOpenAudio!=null && OnOpenAudio.Length>0) {
				GameManager.Instance.audioManager.PlaySound(this.OnOpenAudio);
			}

			this.movementStarted = Time.time;
			this.movementCompleted = false;
			this.statusTransitionTo = Status.opened;

			/* Prepare blades for transition */
			for(int i=0; i<this.blades.Length; i++) {

				Blade blade = this.blades[i];

				// Capturing the current pose makes the offsets relative to wherever the blade is
				// now, including a pose left by the previous move.
				blade.startPosition = blade.target.transform.localPosition;
				blade.startRotation = blade.target.transform.localRotation.eulerAngles;

				blade.targetPosition = blade.openTranslate;
				blade.targetRotation = blade.openRotate;

			}
		}

	}

	public void Close() {

		// Mirrors Open: acts only on a committed open door with no running move, and applies each
		// blade's close offsets.
		if(this.status==Status.opened && this.movementStarted==Mathf.NegativeInfinity) {
			
			if(this.debug) {
				Debug.Log("Door " + this.gameObject.name + ": CLOSE");
			}

			/* Call close properties and events */
			this.OnCloseStart.Invoke();
			if(!instant && OnCloseAudio!=null && OnCloseAudio.Length>0) {
				GameManager.Instance.audioManager.PlaySound(this.OnCloseAudio);
			}

			this.movementStarted = Time.time;
			this.movementCompleted = false;
			this.statusTransitionTo = Status.closed;

			/* Prepare blades for transition */
			for(int i=0; i<this.blades.Length; i++) {

				Blade blade = this.blades[i];

				blade.startPosition = blade.target.transform.localPosition;
				blade.startRotation = blade.target.transform.localRotation.eulerAngles;

				blade.targetPosition = blade.closeTranslate;
				blade.targetRotation = blade.closeRotate;

			}
		}

	}

}
