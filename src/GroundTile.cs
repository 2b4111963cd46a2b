/*
 * Manages one walkable ground tile: its lock and visibility state, the character standing on it,
 * and the tile events raised when characters enter or leave. In edit mode, Update reapplies the
 * serialized locked and visible flags each frame, using the nullable previous values to act only
 * on changes. Characters report pre-enter, enter and exit, which set currentCharacter, pass the
 * event to an optional TileDamage, and after triggerDelayTime send it to each registered listener
 * and then to the tile's own TileEventListener. The floor-check child created in Awake is switched
 * on while a character is present and switched off two real-time seconds after the last exit.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class GroundTile : MonoBehaviour {
	/// <summary>
	/// Copied into every enter and exit TileEvent as the tile uid, which listener filters compare
	/// with tileUid.
	/// </summary>
	public string uid = string.Empty;
	public bool canGoFront = true;
	public bool canGoLeft = true;
	public bool canGoBack = true;
	public bool canGoRight = true;

	/// <summary>
	/// Serialized so it can be toggled in the inspector; CheckVisible compares it with visiblePrev
	/// and calls SetVisible or SetInvisible when they differ.
	/// </summary>
	[SerializeField]
	protected bool visible = true;
	public Transform groundPosition;
	public bool debug = false;

	/// <summary>
	/// Seconds of scaled game time between an enter or exit and the dispatch to listeners.
	/// </summary>
	public float triggerDelayTime = 0.15f;
	/// <summary>
	/// Each entry pairs a TileEventListener with the filter it applies to this tile's events;
	/// AddEventListener keeps at most one copy of the same entry.
	/// </summary>
	[SerializeField] protected List<TileEventListener.TileEventListenerWithFilters> eventListeners = new List<TileEventListener.TileEventListenerWithFilters>();


	/// <summary>
	/// Filled in by the floor checks while they are active and cleared by
	/// DoDeactivateSurroundingTilesCheck once no character occupies the tile.
	/// </summary>
	[System.Serializable]
	public class SurroundingTiles {
		public GroundTile front, back, left, right;
	}
	[Header("Surrounding Tiles ---------------")]
	public SurroundingTiles surroundingTiles = new SurroundingTiles();

	/// <summary>
	/// Inspector-editable lock flag; Lock and Unlock keep it in step with lockCollisionObject being
	/// active.
	/// </summary>
	[SerializeField] protected bool locked = false;
	/// <summary>
	/// Null until Lock or Unlock first runs, so the first CheckLocked always applies the serialized
	/// value and the debug print in Lock or Unlock stays silent for that initial sync.
	/// </summary>
	protected bool? lockedPrev = null;
	protected bool? visiblePrev = null;
	/// <summary>
	/// Enabled while locked, presumably to block movement onto the tile.
	/// </summary>
	[SerializeField] protected GameObject lockCollisionObject;
	[SerializeField] protected GameObject tileMeshGameObject;
	[SerializeField] protected GameObject tileDecorationsGameObject;
	[SerializeField] protected GameObject tileBaseGameObject;
	/// <summary>
	/// While true, UpdateCharacterPosition snaps the occupant to groundPosition every frame so it
	/// rides along with the tile.
	/// </summary>
	public bool isMoving = false;

	/// <summary>
	/// Set on enter; cleared on exit only if the exiting character is this one.
	/// </summary>
	public Character currentCharacter;
	[HideInInspector] public TileDamage damage;

	/// <summary>
	/// When this character enters, the editor is paused with Debug.Break.
	/// </summary>
	public Character debugIfCharacterEnters = null;

	protected TileEventListener selfEventListener;
	[Header("Required configuration")]
	public GameObject prefabFloorChecks;
	/// <summary>
	/// Runtime instance of prefabFloorChecks, parented to this tile.
	/// </summary>
	[HideInInspector] public GameObject surroundingTilesCheck;

	[Header("Related tiles ---------------")]
	[SerializeField] public GroundTile[] relatedGroundTiles;


	protected BoxCollider myCollider;
	protected Rigidbody myRigidbody;

	/// <summary>
	/// One-shot tool field: OnValidate copies the mesh onto the tile mesh and then clears this
	/// field.
	/// </summary>
	[Header("Tools ---------------")]
	[SerializeField] [Tooltip("Set a mesh to update the visualobject mesh, useful to pick multiple tiles and update them at once")]
	protected Mesh updateMesh;

	/// <summary>
	/// Because of ExecuteInEditMode, Awake also runs in the editor, so the floor checks are only
	/// instantiated when the game is playing.
	/// </summary>
	public void Awake() {
		if (prefabFloorChecks == null) {
			Debug.LogWarning ("PrefabFloorChecks not set. Required for "+gameObject.name);
		}
		else {
			if (Application.isPlaying == true) {
				surroundingTilesCheck = GameObject.Instantiate (prefabFloorChecks, transform.position, transform.rotation, transform);
				surroundingTilesCheck.SetActive (false);
				// The true argument includes inactive children, which matters because the instance
				// was just deactivated; each check receives a back-reference to this tile.
				GroundTileFloorCheck[] checkComponents = surroundingTilesCheck.GetComponentsInChildren<GroundTileFloorCheck> (true);
				foreach (GroundTileFloorCheck check in checkComponents) {
					check.groundTileScript = this;
				}
			}
		}
	}

	// Use this for initialization
	public void Start () {
		// Label style used for editor drawing; its text colour comes from gizmoColorText.
		if (Application.isEditor == true) {
			labelUidStyle = new GUIStyle ();
			labelUidStyle.fontSize = 15;
			labelUidStyle.normal.textColor = gizmoColorText;
			labelUidStyle.alignment = TextAnchor.MiddleCenter;
		}
		

		myCollider = GetComponent<BoxCollider> ();
		myRigidbody = GetComponent<Rigidbody> ();
		damage = GetComponent<TileDamage> ();
		selfEventListener = GetComponent<TileEventListener> ();
		
		// Syncs the serialized locked and visible flags with the objects and collision state they
		// control; the nullable previous values force this first sync.
		CheckLocked ();
		CheckVisible ();

		if (surroundingTilesCheck != null) {
			surroundingTilesCheck.SetActive (false);
		}
	}

	// Update is called once per frame
	public void Update () {

		UpdateCharacterPosition ();

		// Outside play mode this lets toggling locked or visible in the inspector take effect
		// immediately.
		if (Application.isEditor == true) {
			CheckLocked ();
			CheckVisible ();
		}
	}

	/// <summary>
	/// Keeps the occupant on a moving tile, but not while the character is moving itself or is set
	/// to ignore tile movement.
	/// </summary>
	public void UpdateCharacterPosition() {
		if (currentCharacter != null && isMoving == true) {
			if(currentCharacter.movement.ignoreTileMovement == false && currentCharacter.movement.isMoving == false) {
				currentCharacter.transform.position = groundPosition.position;
			}
		}
	}
	
	/// <summary>
	/// Reached from inspector sync via CheckLocked or called directly; the message is printed only
	/// in a build, with debug set, and after the first sync.
	/// </summary>
	public void Lock() {
		if (debug == true) {
			if (Application.isEditor == false && lockedPrev != null) print (gameObject.name + " locked");
		}
		locked = true;
		lockedPrev = true;
		if (lockCollisionObject != null) {
			if (lockCollisionObject.activeInHierarchy == false) lockCollisionObject.SetActive (true);
		}
	}
	
	public void Unlock() {
		if (debug == true) {
			if (Application.isEditor == false && lockedPrev != null) print (gameObject.name + " unlocked");
		}
		locked = false;
		lockedPrev = false;
		if (lockCollisionObject != null) {
			if (lockCollisionObject.activeInHierarchy == true) lockCollisionObject.SetActive (false);
		}
	}
	
	public bool isLocked() {
		return(locked);
	}
	
	public bool isVisible() {
		return(visible);
	}

	/// <summary>
	/// True only when a TileDamage component exists, is active and enabled, has status active, and
	/// has a damage type other than none.
	/// </summary>
	public bool hasActiveDamage() {
		return(damage != null && damage.isActiveAndEnabled == true && damage.status == TileDamage.Status.active && damage.damageType != Character.HealthDecrementType.none);
	}
	
	/// <summary>
	/// A visible tile re-enables rigidbody collision detection, shows its mesh and decorations, and
	/// hides the base object.
	/// </summary>
	public void SetVisible() {
		if (debug == true && Application.isEditor == true) {
			if (visiblePrev != null) print (gameObject.name + " made visible");
		}
		visible = true;
		visiblePrev = true;

		ActivateCollisions ();

		if (tileDecorationsGameObject != null) tileDecorationsGameObject.SetActive (true);
		if (tileMeshGameObject != null) {
			if (tileMeshGameObject.activeInHierarchy == false) tileMeshGameObject.SetActive (true);
		}
		if (tileBaseGameObject != null) {
			if (tileBaseGameObject.activeInHierarchy == true) tileBaseGameObject.SetActive (false);
		}
	}

	public void DeactivateCollisions() {
		if (myRigidbody) {
			myRigidbody.detectCollisions = false;
		}
		
	}

	public void ActivateCollisions() {
		if (myRigidbody) {
			myRigidbody.detectCollisions = true;
		}
	}
	
	/// <summary>
	/// The reverse of SetVisible: collision detection off, mesh and decorations hidden, base object
	/// shown.
	/// </summary>
	public void SetInvisible() {
		if (debug == true && Application.isEditor == true) {
			if (visiblePrev != null) print (gameObject.name + " made invisible");
		}
		visible = false;
		visiblePrev = false;

		DeactivateCollisions ();

		if (tileDecorationsGameObject != null) tileDecorationsGameObject.SetActive (false);
		if (tileMeshGameObject != null) {
			if (tileMeshGameObject.activeInHierarchy == true) tileMeshGameObject.SetActive (false);
		}
		if (tileBaseGameObject != null) {
			if (tileBaseGameObject.activeInHierarchy == false) tileBaseGameObject.SetActive (true);
		}
		// A locked invisible tile would keep its lock collider active, so the tile is unlocked
		// here, which also updates lockedPrev.
		if (locked) {
			Debug.LogWarning ("Tile "+gameObject.name+" is locked and set to invisible... will be automatically unlocked to avoid collisions with the tile collider");
			Unlock ();
		}

		
	}

	/// <summary>
	/// Runs in the editor when inspector values change, so assigning updateMesh on several selected
	/// tiles swaps all their meshes at once.
	/// </summary>
	protected void OnValidate() {
		if (updateMesh != null && tileMeshGameObject != null) {
			tileMeshGameObject.GetComponent<MeshFilter> ().mesh = updateMesh;
		}
		// Cleared every time so the same mesh can be assigned again later and a stale value is
		// never reapplied.
		updateMesh = null;
	}

	
	/// <summary>
	/// Calls Lock or Unlock only when the flag differs from the last applied value, or when none
	/// has been applied yet.
	/// </summary>
	protected void CheckLocked() {
		if (lockedPrev != locked) {
			if (locked) Lock ();
			else Unlock ();
		}
	}

	protected void CheckVisible() {
		if (visiblePrev != visible) {
			if (visible) SetVisible ();
			else SetInvisible ();
		}
	}

	
	public void RemoveEventListener(TileEventListener.TileEventListenerWithFilters eventListener) {
		eventListeners.Remove (eventListener);
	}

	/// <summary>
	/// Removing first stops the same entry being registered twice and moves an existing entry to
	/// the end of the dispatch order.
	/// </summary>
	public void AddEventListener(TileEventListener.TileEventListenerWithFilters eventListener) {
		eventListeners.Remove (eventListener);
		eventListeners.Add (eventListener);
	}

	/// <summary>
	/// StartCoroutine cannot run on an inactive GameObject, so events from a tile that is inactive
	/// in the hierarchy are dropped.
	/// </summary>
	protected void TriggerTileEvent (TileEvent tileEvent) {

		if (gameObject.activeInHierarchy == true) {
			StartCoroutine (TriggerTileEventCoroutine (tileEvent, triggerDelayTime));
		}
		
	}
	/// <summary>
	/// The listener list is read only after the delay, so listeners added or removed during the
	/// wait are taken into account.
	/// </summary>
	protected IEnumerator TriggerTileEventCoroutine(TileEvent tileEvent, float delayTime) {
		yield return new WaitForSeconds (delayTime);
		
		foreach (TileEventListener.TileEventListenerWithFilters eventListenerWithFilters in eventListeners) {
			if(eventListenerWithFilters != null) {
				eventListenerWithFilters.eventListener.TriggerTileEvent (tileEvent, eventListenerWithFilters.eventFilter);
			}
		}
		
		// The tile's own listener checks its autoTriggers after all registered listeners have
		// received the event.
		if (selfEventListener != null) {
			selfEventListener.AutoTriggerTileEvent (tileEvent);
		}

	}

	
	/// <summary>
	/// Stopping the pending exit coroutine keeps the floor checks alive when a character arrives
	/// within two seconds of another leaving; this step does not set currentCharacter or raise any
	/// event.
	/// </summary>
	public void TriggerCharacterPreEnter(Character character) {
		StopCoroutine ("TriggerCharacterExitCoroutine");

		if (character.isAlive () == false) return;

		surroundingTilesCheck.SetActive (true);

		if (debug == true) {
			print ("Character " + character.gameObject.name + " pre-enter into " + gameObject.name);
		}
	}

	/// <summary>
	/// Dead characters are ignored entirely, so they neither occupy the tile nor trigger damage or
	/// events.
	/// </summary>
	public void TriggerCharacterEnter(Character character) {
		StopCoroutine ("TriggerCharacterExitCoroutine");
		
		if (character.isAlive () == false) return;
		
		surroundingTilesCheck.SetActive (true);
		
		if (debug == true) {
			print ("Character " + character.gameObject.name + " enter into " + gameObject.name);
		}
		
		// Becomes the occupant that UpdateCharacterPosition moves and that exit handling compares
		// against.
		currentCharacter = character;
		
		// Debug.Break pauses the editor at the end of the frame, so the rest of this method still
		// runs.
		if (debugIfCharacterEnters != null && character == debugIfCharacterEnters) {
			if (debug == true) print ("Debug Break: Character " + character.gameObject.name + " entered " + gameObject.name);
			Debug.Break ();
		}

		TileEvent tileEvt = TileEvent.NewEnterEvent (uid, gameObject, character.gameObject);
		// Damage is applied on enter only when the tile is visible, while exit damage below has no
		// visibility check.
		if (damage != null && damage.isActiveAndEnabled == true && tileEvt.character != null) {
			if (visible == true) {
				damage.TriggerEnter (tileEvt);
			}
		}
		TriggerTileEvent (tileEvt);
	}
	
	/// <summary>
	/// An active tile restarts the two-second timer, so repeated exits extend the delay; an
	/// inactive tile cannot start the coroutine and deactivates its floor checks immediately.
	/// </summary>
	public void TriggerCharacterExit(Character character) {
		if (gameObject.activeInHierarchy == true) {
			DoCharacterExit (character);

			StopCoroutine ("TriggerCharacterExitCoroutine");
			StartCoroutine ("TriggerCharacterExitCoroutine");
		}
		else {
			DoCharacterExit (character);
			DoDeactivateSurroundingTilesCheck();
		}
		
		
	}

	/// <summary>
	/// Raises the exit event only for living characters; if a different character is the current
	/// occupant it stays in place.
	/// </summary>
	private void DoCharacterExit(Character character) {
		if (character.isAlive () == true) {
			if (debug == true) {
				print ("Character " + character.gameObject.name + " exits " + gameObject.name);
			}
			
			if (currentCharacter == character) {
				currentCharacter = null;
			}

			TileEvent tileEvt = TileEvent.NewExitEvent (uid, gameObject, character.gameObject);
			// TileDamage sees the exit before listeners, which get it only after triggerDelayTime.
			if (damage != null && damage.isActiveAndEnabled == true && tileEvt.character != null) {
				damage.TriggerExit (tileEvt);
			}
			TriggerTileEvent (tileEvt);
		}
	}
	
	
	/// <summary>
	/// Skipped while a character still occupies the tile, so a character entering during the
	/// two-second wait keeps the checks and neighbour references alive.
	/// </summary>
	private void DoDeactivateSurroundingTilesCheck() {
		if (currentCharacter == null) {
			surroundingTiles.front = null;
			surroundingTiles.back = null;
			surroundingTiles.left = null;
			surroundingTiles.right = null;
			surroundingTilesCheck.SetActive (false);
		}
		
	}
	
	/// <summary>
	/// Uses real time so a paused or slowed game still turns the checks off after two seconds.
	/// </summary>
	public IEnumerator TriggerCharacterExitCoroutine() {
		yield return new WaitForSecondsRealtime (2f);

		DoDeactivateSurroundingTilesCheck();
	}


	
	/// <summary>
	/// Colours kept for editor drawing; only gizmoColorText is used in the code shown, for the
	/// label style set up in Start.
	/// </summary>
	protected Color gizmoColorAllow = new Color (0f, 0f, 0f, 0.2f);
	protected Color gizmoColorDisallow = new Color (1f, 0f, 0f, 0.5f);
	protected Color gizmoColorCenter = new Color (1f, 1f, 1f, 0.1f);
	protected Color gizmoColorDeath = new Color (1f, 130f / 255f, 0f, 0.5f);
	protected Color gizmoColorLock = new Color (1f, 0f, 0f, 0.2f);
	protected Color gizmoColorText = new Color (0f, 0f, 0f, 1f);
	protected Color gizmoColorListeners = new Color (1f, 0f, 0f, 0.25f);
	protected GUIStyle labelUidStyle;
}
