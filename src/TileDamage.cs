/*
 * Runs a damage state machine on a tile or trap object, moving between the Status values as
 * characters enter and leave and as timers expire. SetStatus records the new status, plays its
 * sound and calls ProcessStatus, which runs once per status change. It broadcasts the status to
 * children and animators, swaps the visual objects and fires the matching event, then may chain
 * further changes directly or through delayed coroutines. TriggerEnter and TriggerExit feed
 * TileEvents in and check them against the filter lists to decide on activation, hit and
 * deactivation. The hit state applies damage to the character in the held event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

// Keep checking for a damage condition and eventually broadcast

public class TileDamage : MonoBehaviour {

	[HideInInspector]
	public bool initialized;

	[HideInInspector]
	public string lastSync;


    [HideInInspector]
    public Trap trap;

    /// <summary>
    /// The numeric values matter: BroadcastStatus passes the cast integer to animators, so
    /// reordering entries changes what every animator controller receives.
    /// </summary>
    public enum Status {
        disabled,               // 0
        waitingActivation,      // 1 checks for trigger entry + activation condition
        active,                 // 2
        activating,             // 3
        deactivating,           // 4
        hit,                    // 5
        completed               // 6
    }
    /// <summary>
    /// Status captured in Awake; OnEnable restores it for tiles so a re-enabled tile restarts its
    /// cycle from the status it was configured with.
    /// </summary>
    protected Status bootStatus;
    /// <summary>
    /// Guards ProcessStatus so each status runs its side effects once; SetStatus clears it, and a
    /// later ProcessStatus call for an already processed status does nothing.
    /// </summary>
    protected bool statusProcessed;
    public Status status = Status.waitingActivation;
    public Status statusAfterDeactivation = Status.waitingActivation;
    public Status statusAfterHit = Status.completed;
    /// <summary>
    /// Delay in seconds before moving from hit to statusAfterHit; zero makes that change
    /// immediately inside the hit processing.
    /// </summary>
    public float timeOnHit;
    public bool debug;
    public bool debugGizmo;
    public bool debugAnimation;
    public Character.HealthDecrementType damageType;
    public int damageAmount;
    protected Status prevStatus;
    /// <summary>
    /// Seconds spent in activating before switching to active; zero switches at once.
    /// </summary>
    public float activationCountdownTime;
    /// <summary>
    /// Timings for the automatic cycle: activateTime is the wait in waitingActivation and
    /// deactivateTime the wait in active; a value of zero or below disables that automatic step.
    /// </summary>
    [Serializable]
    public class AutoActivationSequence
    {
        public float offsetTime;
        public float activateTime;
        public float deactivateTime;
    }
    public AutoActivationSequence autoActivationSequence;
    /// <summary>
    /// Marks that the first automatic timer has been started, so offsetTime is added only once, to
    /// that first wait.
    /// </summary>
    protected bool autoActivationSequenceStarted;
    [HideInInspector]
    public bool isTile;
    [HideInInspector]
    public bool isTrap;
    /// <summary>
    /// Most recent TileEvent from a character entering; it is the source of the character for
    /// events and damage, and it is cleared after a hit or when that same target exits.
    /// </summary>
    protected TileEvent activeTileEvent;

    [Serializable]
    public class TileDamageEventFilter : TileEventListener.TileEventFilter
    {
    }
    /// <summary>
    /// In each list a single passing filter is enough; an empty list never passes, so with no
    /// activation filters a character entering cannot start activation.
    /// </summary>
    public List<TileDamageEventFilter> activationCondition = new List<TileDamageEventFilter>();
    public List<TileDamageEventFilter> deactivationCondition = new List<TileDamageEventFilter>();
    public List<TileDamageEventFilter> hitCondition = new List<TileDamageEventFilter>();

    [Serializable]
    public class TriggerWithCharacterParam : UnityEvent<Character> { }
    [Serializable]
    public class EventListeners
    {
        public UnityEvent OnStatusDisabled = new UnityEvent();
        public UnityEvent OnStatusWaitingActivation = new UnityEvent();
        public TriggerWithCharacterParam OnStatusActivating = new TriggerWithCharacterParam();
        public TriggerWithCharacterParam OnStatusActive = new TriggerWithCharacterParam();
        public TriggerWithCharacterParam OnStatusDeactivating = new TriggerWithCharacterParam();
        public TriggerWithCharacterParam OnStatusHit = new TriggerWithCharacterParam();
        public UnityEvent OnStatusCompleted = new UnityEvent();
    }
    public EventListeners eventListeners;
    [Serializable]
    public class VisualGameObjects
    {
        public GameObject disabled;
        public GameObject waitingActivation;
        public GameObject activating;
        public GameObject active;
        public GameObject deactivating;
        public GameObject hit;
        public GameObject completed;
    }
    public VisualGameObjects visualGameObjects;
    [Serializable]
    public class Sounds
    {
        public AudioSource audioHit;
        public AudioSource audioActive;
        public AudioSource audioCompleted;
        public AudioSource audioWaitingActivation;
    }
    public Sounds sounds;
    
    /// <summary>
    /// Animators collected in Awake that declare a TileDamageChange parameter; only these receive
    /// status updates.
    /// </summary>
    protected List<Animator> animators = new List<Animator>();

	public void Awake()
	{
		bootStatus = status;
		isTile = IsTile();
		isTrap = IsTrap();

        // Inactive children are returned too, but only animators active in the hierarchy at Awake
        // are kept, so ones enabled later are not driven.
        Animator[] modelAnimators = GetComponentsInChildren<Animator>(true);
        foreach (Animator modelAnimator in modelAnimators)
        {
            if (modelAnimator.gameObject.activeInHierarchy)
            {
                foreach (AnimatorControllerParameter param in modelAnimator.parameters)
                {
                    if (param.name == "TileDamageChange")
                    {
                        animators.Add(modelAnimator);
                        break;
                    }
                }
            }
        }
	}

	public bool IsTile()
	{
		return (GetComponent<GroundTile>() != null);
	}

	public bool IsTrap()
	{
		return (GetComponent<Trap>() != null);
	}

	public bool HasTrap()
	{
		return GetComponentsInChildren<Trap> (true).Length > 0;
	}


	/// <summary>
	/// Only objects carrying a GroundTile reset here; other objects keep their current status
	/// across a disable and re-enable.
	/// </summary>
	public void OnEnable()
	{
		if (isTile)
		{
			status = bootStatus;
			autoActivationSequenceStarted = false;
			statusProcessed = false;
			ProcessStatus();
		}
	}
	public void OnDisable()
	{
		// Cancels pending timed transitions, since Unity coroutines do not survive the object
		// being disabled.
		StopAllCoroutines();
	}

	public void SetStatusDisabled()
	{
		SetStatus(Status.disabled);
	}
	public void SetStatusWaiting()
	{
		SetStatus(Status.waitingActivation);
	}

	/// <summary>
	/// Sends the status name as a string to every child receiver, and the status integer plus a
	/// change trigger to each collected animator whose own object is active.
	/// </summary>
	protected void BroadcastStatus()
	{
        BroadcastMessage("TileDamageStatus", status.ToString(), SendMessageOptions.DontRequireReceiver);
        foreach (Animator animator in animators)
        {
            if (animator.gameObject.activeSelf)
            {
                if (debugAnimation)
                {
                    Debug.Log(animator.gameObject.name + ": Setting animation status to '" + status + "'");
                }
                animator.SetInteger("TileDamageStatus", (int)status);
                animator.SetTrigger("TileDamageChange");
            }
        }
    }

    /// <summary>
    /// Turns off every assigned visual except the one for the current status, then turns that one
    /// on; an object assigned to several states stays active when any of them is current.
    /// </summary>
    protected void SetVisualObject()
    {
        GameObject targetVisualObject = null;
        switch (status)
        {
            case Status.disabled: targetVisualObject = visualGameObjects.disabled; break;
            case Status.waitingActivation: targetVisualObject = visualGameObjects.waitingActivation; break;
            case Status.activating: targetVisualObject = visualGameObjects.activating; break;
            case Status.active: targetVisualObject = visualGameObjects.active; break;
            case Status.deactivating: targetVisualObject = visualGameObjects.deactivating; break;
            case Status.hit: targetVisualObject = visualGameObjects.hit; break;
            case Status.completed: targetVisualObject = visualGameObjects.completed; break;
            default: break;
        }
        if (visualGameObjects.disabled != null && visualGameObjects.disabled != targetVisualObject) visualGameObjects.disabled.SetActive(false);
        if (visualGameObjects.waitingActivation != null && visualGameObjects.waitingActivation != targetVisualObject) visualGameObjects.waitingActivation.SetActive(false);
        if (visualGameObjects.activating != null && visualGameObjects.activating != targetVisualObject) visualGameObjects.activating.SetActive(false);
        if (visualGameObjects.active != null && visualGameObjects.active != targetVisualObject) visualGameObjects.active.SetActive(false);
        if (visualGameObjects.deactivating != null && visualGameObjects.deactivating != targetVisualObject) visualGameObjects.deactivating.SetActive(false);
        if (visualGameObjects.hit != null && visualGameObjects.hit != targetVisualObject) visualGameObjects.hit.SetActive(false);
        if (visualGameObjects.completed != null && visualGameObjects.completed != targetVisualObject) visualGameObjects.completed.SetActive(false);
        if (targetVisualObject != null) targetVisualObject.SetActive(true);
    }


    /// <summary>
    /// Nested SetStatus calls made from the branches below run their own full processing before
    /// control returns here.
    /// </summary>
    protected void ProcessStatus()
    {
        if (!statusProcessed)
        {
            // The character is captured before any branch runs, because the hit branch clears
            // activeTileEvent.
            Character activeCharacter = (activeTileEvent != null ? activeTileEvent.character : null);

            // Set before any callbacks so a re-entrant ProcessStatus for the same status returns
            // at once instead of repeating events.
            statusProcessed = true;

            if (debug) Debug.Log(gameObject.name + ": ProcessStatus() in status " + status);

            BroadcastStatus();

            SetVisualObject();

            if (status == Status.disabled)
            {
                if (eventListeners.OnStatusDisabled != null)
                {
                    eventListeners.OnStatusDisabled.Invoke();
                }
            }
            else if (status == Status.waitingActivation)
            {
                if (eventListeners.OnStatusWaitingActivation != null)
                {
                    eventListeners.OnStatusWaitingActivation.Invoke();
                }
                // Example with offsetTime 1 and activateTime 2: the first wait lasts 3 seconds,
                // and each later return to waitingActivation waits 2 seconds.
                if (autoActivationSequence.activateTime > 0)
                {
                    if (!autoActivationSequenceStarted)
                    {
                        if (debug) Debug.Log(gameObject.name + ": AutoActivating sequence requested...");
                        autoActivationSequenceStarted = true;
                        SetStatusAfterTime(Status.waitingActivation, Status.activating, autoActivationSequence.activateTime + autoActivationSequence.offsetTime);
                    }
                    else
                    {
                        SetStatusAfterTime(Status.waitingActivation, Status.activating, autoActivationSequence.activateTime);
                    }
                }
            }
            else if (status == Status.activating)
            {
                if (eventListeners.OnStatusActivating != null)
                {
                    eventListeners.OnStatusActivating.Invoke(activeCharacter);
                }
                SetStatusAfterTime(Status.activating, Status.active, activationCountdownTime);
            }
            else if (status == Status.active)
            {
                if (eventListeners.OnStatusActive != null)
                {
                    eventListeners.OnStatusActive.Invoke(activeCharacter);
                }
                // A character already standing on the tile when it becomes active is hit at once,
                // without waiting for a new enter event.
                if ((activeTileEvent != null) && CheckFilterConditions("hit", activeTileEvent, hitCondition))
                {
                    SetStatus(Status.hit);
                }
                // The timer only fires if the tile is still active when it expires;
                // SetStatusAfterTimeCoroutine checks the required status at that time.
                if (autoActivationSequence.deactivateTime > 0)
                {
                    if (!autoActivationSequenceStarted)
                    {
                        autoActivationSequenceStarted = true;
                        SetStatusAfterTime(Status.active, Status.deactivating, autoActivationSequence.deactivateTime + autoActivationSequence.offsetTime);
                    }
                    else
                    {
                        SetStatusAfterTime(Status.active, Status.deactivating, autoActivationSequence.deactivateTime);
                    }
                }
            }
            else if (status == Status.deactivating)
            {
                if (eventListeners.OnStatusDeactivating != null)
                {
                    eventListeners.OnStatusDeactivating.Invoke(activeCharacter);
                }
                // Deactivating is transient: its event fires and the status moves straight on to
                // statusAfterDeactivation.
                SetStatus(statusAfterDeactivation);
            }
            else if (status == Status.completed)
            {
                if (eventListeners.OnStatusCompleted != null)
                {
                    eventListeners.OnStatusCompleted.Invoke();
                }
            }
            else if (status == Status.hit)
            {
                if (activeTileEvent != null)
                {
                    if (damageType != Character.HealthDecrementType.none)
                    {
                        // Damage goes to the player or enemy reference of the held event, chosen
                        // by the kind of character; damageType none skips damage but the hit event
                        // still fires.
                        if (activeCharacter.isPlayer())
                        {
                            activeTileEvent.player.HealthDecrement(damageAmount, damageType, activeTileEvent);
                        }
                        else if (activeCharacter.isEnemy())
                        {
                            activeTileEvent.enemy.HealthDecrement(damageAmount, damageType, activeTileEvent);
                        }
                    }
                    if (eventListeners.OnStatusHit != null)
                    {
                        eventListeners.OnStatusHit.Invoke(activeCharacter);
                    }
                }
                // Cleared before moving on, so the same entry cannot cause a second hit when the
                // tile becomes active again.
                activeTileEvent = null;
                // With the default statusAfterHit of completed and timeOnHit 0, a single hit ends
                // the tile's cycle at once.
                if (timeOnHit == 0)
                {
                    SetStatus(statusAfterHit);
                }
                else
                {
                    SetStatusAfterTime(status, statusAfterHit, timeOnHit);
                }
            }
            
        }
    }
    
    /// <summary>
    /// Events without a character are ignored. A matching enter in waitingActivation starts
    /// activating; in active it causes a hit.
    /// </summary>
    public void TriggerEnter(TileEvent tileEvent)
    {
        Character character = tileEvent.character;
        if (character != null)
        {
            activeTileEvent = tileEvent;
            if (status == Status.waitingActivation)
            {
                if ((activeTileEvent != null) && CheckFilterConditions("activation", activeTileEvent, activationCondition))
                {
                    SetStatus(Status.activating);
                }
            }
            else if (status == Status.active)
            {
                if ((activeTileEvent != null) && CheckFilterConditions("hit", activeTileEvent, hitCondition))
                {
                    SetStatus(Status.hit);
                }
            }
            // Makes sure the current status is processed even when no transition happened above;
            // after a SetStatus call it returns immediately.
            ProcessStatus();
        }
    }

    /// <summary>
    /// Filters use the exiting event; the held event is only cleared when it belongs to the same
    /// target object, so another character's exit leaves it in place.
    /// </summary>
    public void TriggerExit(TileEvent tileEvent)
    {
        Character character = tileEvent.character;
        if (character != null)
        {
            // The deactivation check runs before the active event is cleared, only while some
            // event is still held and the tile is activating or active.
            if ((activeTileEvent != null) && (status == Status.activating || status == Status.active) && CheckFilterConditions("deactivation", tileEvent, deactivationCondition))
            {
                SetStatus(Status.deactivating);
            }
            if ((activeTileEvent != null) && (activeTileEvent.targetGameObject == tileEvent.targetGameObject))
            {
                activeTileEvent = null;
            }
            ProcessStatus();
        }
    }

    /// <summary>
    /// Returns true at the first filter that yields PassFilters.yes; with debug on, each rejected
    /// filter is logged with its index and the reason returned by CheckFilters.
    /// </summary>
    protected bool CheckFilterConditions(string checkOrigin, TileEvent tileEvent, List<TileDamageEventFilter> filterConditions)
    {
        int conditionIndex = 0;
		string debugPrefix = "TileDamage " + tileEvent.uid;
        foreach (TileDamageEventFilter filterCondition in filterConditions)
        {
            string debugFilter = string.Empty;
			TileEventListener.PassFilters conditionCheckResult = TileEventListener.CheckFilters(filterCondition, tileEvent, out debugFilter);
			if (conditionCheckResult == TileEventListener.PassFilters.yes)
            {
                return true;
            }
            else
            {
				if (debug)
				{
					if (debugFilter.Length > 0) debugFilter = " " + debugFilter;
					Debug.Log(debugPrefix + " condition KO @" + checkOrigin + " #" + conditionIndex + " (Don't match filters, reason: " + conditionCheckResult + debugFilter + ")");
				}
			}
            conditionIndex++;
        }
        return false;
    }

    /// <summary>
    /// Only active, completed, hit and waitingActivation have sounds; PlaySound leaves a sound
    /// already playing untouched instead of restarting it.
    /// </summary>
    public void SetStatus(Status status)
    {
        // The timed transitions are this script's only coroutines, so stopping them all drops
        // any pending one from an earlier status.
        StopAllCoroutines();
        if (debug) Debug.Log(gameObject.name + ": SetStatus(" + status + ")");
        // prevStatus stores the status being left.
        prevStatus = this.status;
        this.status = status;
        statusProcessed = false;
        if (status == Status.active)
        {
            PlaySound(sounds.audioActive);
        }
        else if (status == Status.completed)
        {
            PlaySound(sounds.audioCompleted);
        }
        else if (status == Status.hit)
        {
            PlaySound(sounds.audioHit);
        }
        else if (status == Status.waitingActivation)
        {
            PlaySound(sounds.audioWaitingActivation);
        }
        ProcessStatus();
    }

    /// <summary>
    /// A zero delay applies the change synchronously, and only if the current status matches; any
    /// other delay goes through a coroutine.
    /// </summary>
    public void SetStatusAfterTime(Status requiredStatusCondition, Status newStatusCondition, float time)
    {
        if (time == 0)
        {
            if (status == requiredStatusCondition)
            {
                SetStatus(newStatusCondition);
            }
        }
        else
        {
            StartCoroutine(SetStatusAfterTimeCoroutine(requiredStatusCondition, newStatusCondition, time));
        }
    }

    /// <summary>
    /// The required status is checked after the wait, so a status change during the delay cancels
    /// the transition even if the coroutine survived.
    /// </summary>
    public IEnumerator SetStatusAfterTimeCoroutine(Status requiredStatusCondition, Status newStatusCondition, float time)
    {
        // A negative time skips the wait; the code up to the first yield runs inside
        // StartCoroutine, so the change happens during the call.
        if (time >= 0)
        {
            if (debug) Debug.Log(gameObject.name + ": SetStatusAfterTime(" + newStatusCondition + ") in " + time + " seconds...");
            yield return new WaitForSeconds(time);
        }
        if (status == requiredStatusCondition)
        {
            SetStatus(newStatusCondition);
        }
    }

    public void StopAllSounds()
    {
        if ((sounds.audioActive != null) && sounds.audioActive.isPlaying)
        {
            sounds.audioActive.Stop();
        }
        if ((sounds.audioCompleted != null) && sounds.audioCompleted.isPlaying)
        {
            sounds.audioCompleted.Stop();
        }
        if ((sounds.audioHit != null) && sounds.audioHit.isPlaying)
        {
            sounds.audioHit.Stop();
        }
        if ((sounds.audioWaitingActivation != null) && sounds.audioWaitingActivation.isPlaying)
        {
            sounds.audioWaitingActivation.Stop();
        }
    }

    /// <summary>
    /// A null sound is ignored.
    /// </summary>
    public void PlaySound(AudioSource sound)
    {
        if ((sound != null) && !sound.isPlaying)
        {
            sound.Play();
        }
    }
}
