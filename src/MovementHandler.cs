/*
 * Moves a character over a square grid one cell at a time, taking requests from touch swipes,
 * on-screen buttons, keyboard axes or an AutoMoveTowards planner. moveTo starts a step: it snaps
 * the target to the boxSize grid, turns the avatar, lifts it by the role's jump height and records
 * start and end markers. Update then lerps x and z toward the end marker every frame and ends the
 * step once both match and the character is grounded. A scenery collision during a step freezes
 * the lerp, and after a short random delay the step fails and the character returns to its start.
 * Tile changes go through setGroundTile, which fires exit events at once and enter events a few
 * physics steps later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

[RequireComponent(typeof(Character))]
public class MovementHandler : MonoBehaviour
{
    /// <summary>
    /// Fetched in Start. While it is null, Update reads touch swipes instead of on-screen buttons.
    /// </summary>
    protected GamePlayUIManager gamePlayUIManager;

    /// <summary>
    /// Ends of the current step. startMarker is also where a failed step puts the character back.
    /// </summary>
    protected Vector3 startMarker;
    protected Vector3 endMarker;
    /// <summary>
    /// While set, Update re-reads this tile's groundPosition every frame, so the step follows a
    /// tile that moves. endMovement clears it.
    /// </summary>
    protected GroundTile endMarkerGroundTile;
    protected AutoMoveTowards autoMoveTowards;
    protected Vector3[] autoMovingTowardsReferencePositions = new Vector3[0];
    protected Dictionary<Vector3, List<Movement>> autoMovingTowardsMovements = new Dictionary<Vector3, List<Movement>>();
    protected Vector3? autoMovingTowards = null;
    protected Movement currentMovement;
    /// <summary>
    /// Updated only when a step succeeds.
    /// </summary>
    protected Movement previousMovement = Movement.front;
    /// <summary>
    /// startTime and journeyLength give the lerp fraction in Update.
    /// </summary>
    protected float startTime;
    private float journeyLength;

    [Header("Movement:")]
    public int boxSize = 10;
    /// <summary>
    /// When false, NormalizePosition does nothing, but adjustPosition still snaps the targets of
    /// moveTo and endMovement.
    /// </summary>
    public bool normalizePosition = true;
    [HideInInspector]
    public float speed = 40.0f;

    [Header("Can auto control this player directly?")]
    public bool canAutoMove = true;
    [Header("Can user control this player directly?")]
    public bool canUserMove = true;

    public GameObject avatarObject;
    public Animator avatarContainerAnimator;
    public Transform avatarObjectBackTransform;

    /// <summary>
    /// Each flag, when true, makes the matching canGo method return false. Awake and
    /// ResetCollisions clear all four.
    /// </summary>
    public bool collisionFront = true;
    public bool collisionBack = true;
    public bool collisionLeft = true;
    public bool collisionRight = true;

    [Header("Layers that will prevent player movement to the cell:")]
    public LayerMask sceneryLayers;

    [HideInInspector]
    public float maxCharacterStepHeight = 5.0f;
    [HideInInspector]
    public float maxCharacterDropHeight = 10.0f;

    public bool debug;
    public bool autoMoveGizmo;
    public bool autoMoveDebug;
    public bool autoMoveBreak;
    [Header("Is alive? won't move if it's not alive")]
    public bool alive = true;
    [Header("Prevent moving tiles from moving me?")]
    public bool ignoreTileMovement;
    [Header("Current status:")]
    public bool isMoving;
    public bool isMovingKinematic;
    /// <summary>
    /// Not set here. Starting a step requires it, and Update ends a step only once it is true
    /// again.
    /// </summary>
    public bool grounded;
    public GroundTile groundTile;
    public Character character;
    protected Collider gOCollider = null;
    protected Rigidbody gORigidbody = null;

    /// <summary>
    /// Caches sibling components and applies the role. It then clears all collision flags, whatever
    /// the inspector held.
    /// </summary>
    private void Awake()
    {
        character = GetComponent<Character>();
        gOCollider = GetComponent<Collider>();
        gORigidbody = GetComponent<Rigidbody>();
        // A character without a role keeps the inspector defaults for speed and heights, and moveTo
        // makes it step without a jump.
        if (character.role != null)
        {
            SetPropertiesFromRole(character.role);
        }
        collisionFront = false;
        collisionBack = false;
        collisionLeft = false;
        collisionRight = false;
    }

    /// <summary>
    /// Copies the movement tuning from the role. The debug log reads character.role, so with debug
    /// on character.role must already be set.
    /// </summary>
    public void SetPropertiesFromRole(CharacterRole role)
    {
        speed = role.speed;
        maxCharacterStepHeight = role.maxCharacterStepHeight;
        maxCharacterDropHeight = role.maxCharacterDropHeight;
        waitBetweenMovements = role.waitBetweenMovements;
        if (debug)
        {
            Debug.Log("MovementHandler: " + character.role.uid + " Setting properties from role " + role.uid);
        }
    }

    /// <summary>
    /// Runs after every Awake. With alive already false, it calls the kill handler so any auto-move
    /// is cleared. The grid snap then repeats every second; the first call waits a random 0.1 to
    /// 1.0 s, which spreads the calls of many handlers over different frames.
    /// </summary>
    void Start()
    {
        gamePlayUIManager = GameManager.Instance.gameScenePlayLevelManager.gamePlayUIManager;
        if (character == null)
        {
            Debug.LogError("Character script must be added as component");
        }
        if (!alive)
        {
            OnCharacterHealthKill(null);
        }
        NormalizePosition();
        InvokeRepeating("NormalizePositionCron", UnityEngine.Random.Range(0.1f, 1.0f), 1.0f);
    }

    protected float doNotMoveUntil;

    /// <summary>
    /// doNotMoveUntil is set by WaitUntilNextMove after each finished step.
    /// </summary>
    public bool IsMovementLockedTemporarily()
    {
        return (Time.time < doNotMoveUntil);
    }

    /// <summary>
    /// A value of (-1, -1) means no touch has begun, so a touch that ends is acted on only after a
    /// Began phase was seen.
    /// </summary>
    protected Vector2 touchOrigin = -Vector2.one;

    /// <summary>
    /// "tap" reads the on-screen buttons of gamePlayUIManager. "swipe" reads raw touches, and
    /// swipes are also used whenever no UI manager exists.
    /// </summary>
    protected string touchControl = "tap";

    void Update()
    {
        // With the game paused, neither the lerp nor input is processed.
        if (Time.timeScale == 0)
        {
            return;
        }

        // Start movement
        if (isMoving && !recentCollision)
        {
            if (endMarkerGroundTile != null)
            {
                endMarker = endMarkerGroundTile.groundPosition.position;
            }

            // Example: speed 40 and journeyLength 10. At 0.125 s fracJourney is 0.5, halfway.
            // Vector3.Lerp clamps the fraction to 1, so later frames stay on endMarker. y is left
            // as it is, so height follows the jump offset and physics.
            float distCovered = (Time.time - startTime) * speed;
            float fracJourney = distCovered / journeyLength;
            Vector3 newPost = Vector3.Lerp(startMarker, endMarker, fracJourney);
            newPost.y = transform.position.y;

            transform.position = newPost;
            // The step ends only when x and z match and the character has landed. A jump that is
            // still in the air keeps the step open.
            if (newPost.z == endMarker.z && newPost.x == endMarker.x && grounded)
            {
                endMovement(true);
            }
        }

        // Ready for a new movement
        if (alive && !IsMovementLockedTemporarily())
        {
            Movement movement = Movement.none;
            Movement requestMovement = Movement.none;
            if (canUserMove && !isMoving && grounded)
            {
                if (touchControl == "swipe" || gamePlayUIManager == null)
                {
                    // Swipe movement
                    if (Input.touchCount > 0)
                    {
                        Touch myTouch = Input.touches[0];
                        if (myTouch.phase == TouchPhase.Began)
                        {
                            touchOrigin = myTouch.position;
                        }
                        else if (myTouch.phase == TouchPhase.Ended && touchOrigin.x >= 0f)
                        {
                            Vector2 touchEnd = myTouch.position;
                            float x = touchEnd.x - touchOrigin.x;
                            float y = touchEnd.y - touchOrigin.y;
                            // The larger drag axis wins, and a tie counts as vertical. For
                            // example, a drag of (30, -50) becomes back.
                            if (Mathf.Abs(x) > Mathf.Abs(y))
                            {
                                if (x > 0f)
                                {
                                    requestMovement = Movement.right;
                                }
                                else
                                {
                                    requestMovement = Movement.left;
                                }
                            }
                            else
                            {
                                if (y > 0f)
                                {
                                    requestMovement = Movement.front;
                                }
                                else
                                {
                                    requestMovement = Movement.back;
                                }
                            }
                        }
                    }
                }
                else if (touchControl == "tap" && gamePlayUIManager != null)
                {
                    // Tapping on UI buttons
                    if (gamePlayUIManager.isRightPressed())
                    {
                        requestMovement = Movement.right;
                    }
                    else if (gamePlayUIManager.isLeftPressed())
                    {
                        requestMovement = Movement.left;
                    }
                    else if (gamePlayUIManager.isFrontPressed())
                    {
                        requestMovement = Movement.front;
                    }
                    else if (gamePlayUIManager.isBackPressed())
                    {
                        requestMovement = Movement.back;
                    }
                    if (debug && requestMovement != Movement.none)
                    {
                        Debug.Log("Movement from tap: " + requestMovement);
                    }
                }

                // Keyboard movement
                if (Input.GetButton("Horizontal"))
                {
                    if (Input.GetAxis("Horizontal") > 0)
                    {
                        requestMovement = Movement.right;
                    }
                    else
                    {
                        requestMovement = Movement.left;
                    }
                }
                if (Input.GetButton("Vertical"))
                {
                    if (Input.GetAxis("Vertical") > 0)
                    {
                        requestMovement = Movement.front;
                    }
                    else
                    {
                        requestMovement = Movement.back;
                    }
                }

                // A request becomes a step only if the matching canGo check passes; otherwise
                // movement stays none.
                if (requestMovement == Movement.right && canGoRight())
                {
                    movement = Movement.right;
                }
                if (requestMovement == Movement.left && canGoLeft())
                {
                    movement = Movement.left;
                }
                if (requestMovement == Movement.front && canGoFront())
                {
                    movement = Movement.front;
                }
                if (requestMovement == Movement.back && canGoBack())
                {
                    movement = Movement.back;
                }
                if (movement != Movement.none)
                {
                    if (debug)
                    {
                        Debug.Log("--------------------------------- " + gameObject.name);
                    }
                    // Every canGo check requires a groundTile, so one exists here. The fallback
                    // below handles a tile with no neighbour that way: it steps boxSize along x
                    // for right and left, or along z for front and back.
                    GroundTile destinationTile = null;
                    if (groundTile != null)
                    {
                        if (movement == Movement.right)
                        {
                            destinationTile = groundTile.surroundingTiles.right;
                        }
                        if (movement == Movement.left)
                        {
                            destinationTile = groundTile.surroundingTiles.left;
                        }
                        if (movement == Movement.front)
                        {
                            destinationTile = groundTile.surroundingTiles.front;
                        }
                        if (movement == Movement.back)
                        {
                            destinationTile = groundTile.surroundingTiles.back;
                        }
                    }
                    if (destinationTile != null)
                    {
                        moveToTile(destinationTile, movement);
                    }
                    else
                    {
                        Vector3 desiredDestination = transform.position;
                        if (movement == Movement.right)
                        {
                            desiredDestination.x += boxSize;
                        }
                        if (movement == Movement.left)
                        {
                            desiredDestination.x -= boxSize;
                        }
                        if (movement == Movement.front)
                        {
                            desiredDestination.z += boxSize;
                        }
                        if (movement == Movement.back)
                        {
                            desiredDestination.z -= boxSize;
                        }
                        moveTo(desiredDestination, movement);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Snaps the position and both markers, so a step in progress keeps grid-aligned ends.
    /// </summary>
    private void NormalizePosition()
    {
        if (!normalizePosition)
        {
            return;
        }
        transform.position = adjustPosition(transform.position);
        startMarker = adjustPosition(startMarker);
        endMarker = adjustPosition(endMarker);
    }

    /// <summary>
    /// Snaps only while the character idles on a known tile, so it never moves a character in
    /// mid-step or in the air.
    /// </summary>
    void NormalizePositionCron()
    {
        if (alive && !isMoving && !isMovingKinematic && grounded && groundTile != null)
        {
            NormalizePosition();
        }
    }

    /// <summary>
    /// Drives auto-movement on physics steps. The planner gets the current position, tile, height
    /// limits, open directions and invulnerability, and returns the next step or none.
    /// </summary>
    void FixedUpdate()
    {
        if (Time.timeScale == 0)
        {
            return;
        }
        if (!IsMovementLockedTemporarily() && autoMoveTowards != null && canAutoMove && !isMoving && grounded && alive && groundTile != null)
        {
            if (autoMoveBreak)
            {
                Debug.Break();
            }
            AutoMoveTowards.MovementEvent movementEvent = autoMoveTowards.CalculateMovementEvent(
                transform.position, groundTile, boxSize, maxCharacterStepHeight, maxCharacterDropHeight,
                canGoFront(), canGoBack(), canGoLeft(), canGoRight(),
                character.invulnerable
            );
            if (movementEvent.movement != Movement.none)
            {
                autoMoveTowards.DoMovementStart(movementEvent);
                bool movementResult = false;
                if (movementEvent.nextGroundTile != null)
                {
                    movementResult = moveToTile(movementEvent.nextGroundTile, movementEvent.movement);
                }
                else
                {
                    movementResult = moveTo(movementEvent.position, movementEvent.movement);
                }
                // A step that moveTo or moveToTile refuses aborts the planner's current run.
                if (!movementResult)
                {
                    autoMoveTowards.DoAbort();
                }
                else
                {
                    autoMoveTowards.DoMovementStart(movementEvent);
                }
            }
            else if (autoMoveTowards != null && !autoMoveTowards.completed)
            {
                autoMoveTowards.DoAbort();
            }

            // A completed planner is released through SetAutoMoveTowards(null), which calls its
            // DoUnset.
            if (autoMoveTowards != null && autoMoveTowards.completed)
            {
                SetAutoMoveTowards(null);
            }
        }
        // The planner's debug flag is kept in sync every physics step, even when no step is taken.
        if (autoMoveTowards != null)
        {
            autoMoveTowards.debug = autoMoveDebug;
        }
    }

    public void setGroundTile(GroundTile groundTile)
    {
        // Stops any pending delayed enter, so only the latest tile request finishes. StopCoroutine
        // by name only matches coroutines started by name, as the one below is.
        StopCoroutine("setGroundTileCoroutine");
        if (groundTile != null)
        {
            StartCoroutine("setGroundTileCoroutine", groundTile);
        }
        else
        {
            // With a null tile the coroutine never yields, so a single MoveNext runs it to the end
            // at once.
            setGroundTileCoroutine(groundTile).MoveNext();
        }
    }

    /// <summary>
    /// Exit and pre-enter events fire at once. The new tile becomes current only after three
    /// physics steps, and during them groundTile, canGo and auto-move still see the old tile.
    /// TriggerTileExit is called even when there was no previous tile.
    /// </summary>
    protected IEnumerator setGroundTileCoroutine(GroundTile groundTile)
    {
        if (this.groundTile != null)
        {
            this.groundTile.TriggerCharacterExit(character);
        }
        character.TriggerTileExit(this.groundTile);

        if (groundTile != null && character != null)
        {
            groundTile.TriggerCharacterPreEnter(character);
        }

        if (groundTile != null)
        {
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
            this.groundTile = groundTile;
            if (groundTile != null)
            {
                groundTile.TriggerCharacterEnter(character);
            }
            character.TriggerTileEnter(groundTile);
        }
        else
        {
            this.groundTile = null;
            character.TriggerTileEnter(null);
        }
    }

    protected bool recentCollision = false;

    /// <summary>
    /// The OR leaves the mask unchanged only when the hit object's layer bit is already in it. For
    /// example, layer 8 adds bit 256. The character is lifted 2 units, and the step fails after 0.1
    /// to 0.3 s.
    /// </summary>
    void OnCollisionEnter(Collision other)
    {
        if (isMoving && (sceneryLayers == (sceneryLayers | (1 << other.gameObject.layer))))
        {
            recentCollision = true;
            if (debug)
            {
                Debug.Log("COLLISION " + this.gameObject.name + " with " + other.gameObject.name);
            }
            if (autoMoveTowards != null)
            {
                autoMoveTowards.DoLastMovementCollision(other, this.gameObject);
            }
            this.gameObject.transform.Translate(0, 2, 0);
            Invoke("endMovementWithError", UnityEngine.Random.Range(0.1f, 0.3f));
        }
    }

    /// <summary>
    /// Unblocks all four directions for the canGo checks.
    /// </summary>
    public void ResetCollisions()
    {
        collisionFront = false;
        collisionBack = false;
        collisionLeft = false;
        collisionRight = false;
    }

    /// <summary>
    /// Each direction needs the character grounded and idle, that flag clear, and a current tile
    /// that allows the move.
    /// </summary>
    public bool canGoFront()
    {
        return grounded && !isMoving && !collisionFront && groundTile != null && groundTile.canGoFront;
    }

    public bool canGoBack()
    {

        return grounded && !isMoving && !collisionBack && groundTile != null && groundTile.canGoBack;
    }

    public bool canGoLeft()
    {
        return grounded && !isMoving && !collisionLeft && groundTile != null && groundTile.canGoLeft;
    }

    public bool canGoRight()
    {
        return grounded && !isMoving && !collisionRight && groundTile != null && groundTile.canGoRight;
    }

    /// <summary>
    /// Targets the tile's transform position rather than its groundPosition. groundTile must not be
    /// null.
    /// </summary>
    public void SetAutoMoveTowardsTile(GroundTile groundTile)
    {
        AutoMoveTowards newAutoMoveTowards = new AutoMoveTowards(groundTile.transform.position);
        SetAutoMoveTowards(newAutoMoveTowards);
    }

    /// <summary>
    /// The previous planner is told with DoUnset before it is replaced. The new planner snaps its
    /// positions through this handler's adjustPosition, so it uses the same grid and the same
    /// no-snap rule on moving tiles. Passing null just clears it.
    /// </summary>
    public void SetAutoMoveTowards(AutoMoveTowards newAutoMoveTowards)
    {
        if (newAutoMoveTowards != null && debug)
        {
            Debug.Log(gameObject.name + " set to automove towards " + newAutoMoveTowards.destination + " ====================");
        }

        if (autoMoveTowards != null)
        {
            if (debug)
            {
                Debug.Log("Unsetting previous autoMoveTowards " + autoMoveTowards.destination + "...");
            }
            autoMoveTowards.DoUnset();
            autoMoveTowards = null;
        }

        autoMoveTowards = newAutoMoveTowards;
        if (newAutoMoveTowards != null)
        {
            autoMoveTowards.normalizationMethod = (vector) => adjustPosition(vector);
            autoMoveTowards.debug = autoMoveDebug;
            autoMoveTowards.DoSet();
        }
    }

    public AutoMoveTowards GetAutoMoveTowards()
    {
        return autoMoveTowards;
    }

    /// <summary>
    /// The guards are checked before endMarkerGroundTile is written, so a move refused by them
    /// leaves the tile target alone.
    /// </summary>
    public bool moveToTile(GroundTile groundTile, Movement movement)
    {
        if (isMoving || !grounded || !alive || movement == Movement.none)
        {
            return false;
        }
        endMarkerGroundTile = groundTile;
        return moveTo(groundTile.groundPosition.position, movement);
    }

    /// <summary>
    /// Returns whether a step started. The destination is snapped first, so a target that rounds to
    /// the current cell is refused.
    /// </summary>
    public bool moveTo(Vector3 destPosition, Movement movement)
    {
        if (isMoving || !grounded || !alive || movement == Movement.none)
        {
            return false;
        }

        destPosition = adjustPosition(destPosition);
        if (transform.position.x == destPosition.x && transform.position.z == destPosition.z)
        {
            return false; // Same position
        }

        isMoving = true;
        // The avatar's local yaw shows the direction: front 0, right 90, back 180, left -90
        // degrees.
        Vector3 currentEulerAngles = new Vector3(avatarObject.transform.localEulerAngles.x, avatarObject.transform.localEulerAngles.y, avatarObject.transform.localEulerAngles.z);
        if (movement == Movement.right)
        {
            currentEulerAngles.y = 90;
        }
        if (movement == Movement.left)
        {
            currentEulerAngles.y = -90;
        }
        if (movement == Movement.front)
        {
            currentEulerAngles.y = 0;
        }
        if (movement == Movement.back)
        {
            currentEulerAngles.y = 180;
        }
        avatarObject.transform.localEulerAngles = currentEulerAngles;

        currentMovement = movement;
        startTime = Time.time;
        startMarker = transform.position;
        endMarker = destPosition;

        if (avatarContainerAnimator != null)
        {
            avatarContainerAnimator.SetTrigger("jump");
        }
        // Translate works in this object's local space by default. A character without a role gets
        // no lift.
        gameObject.transform.Translate(UnityEngine.Vector3.up * (character.role != null ? character.role.jumpHeight : 0f));
        GameManager.Instance.audioManager.PlaySound(character.soundStep);
        if (character.audioStep != null)
        {
            character.audioStep.Play();
        }
        // Measured after the jump offset is applied, but startMarker was taken before it, so the
        // jump is not counted (boxSize for a single step on level ground).
        journeyLength = Vector3.Distance(startMarker, endMarker);

        if (debug)
        {
            Debug.Log(gameObject.name + ": Start movement to " + transform.position);
        }

        // The position reported here already includes the jump offset.
        character.TriggerMovementStarted(currentMovement, transform.position, endMarker, journeyLength);
        return true;
    }

    /// <summary>
    /// Called by name through Invoke from OnCollisionEnter.
    /// </summary>
    protected void endMovementWithError()
    {
        endMovement(false);
    }

    /// <summary>
    /// recentCollision is cleared even when no step is running. The rest runs only once per step,
    /// so extra invokes from more collisions do nothing further.
    /// </summary>
    protected void endMovement(bool success)
    {
        recentCollision = false;
        if (isMoving)
        {
            isMoving = false;
            endMarkerGroundTile = null;
            // On success, the planner and the character are told, and the direction is kept as
            // previousMovement.
            if (success)
            {
                if (debug)
                {
                    Debug.Log(gameObject.name + ": End movement OK " + transform.position);
                }
                if (autoMoveTowards != null)
                {
                    autoMoveTowards.DoLastMovementComplete();
                }
                character.TriggerMovementEnded(currentMovement, transform.position);
                previousMovement = currentMovement;
                currentMovement = Movement.none;
            }
            else
            {
                if (debug)
                {
                    Debug.Log(gameObject.name + ": End movement KO " + transform.position);
                }
                if (autoMoveTowards != null)
                {
                    autoMoveTowards.DoLastMovementAbort();
                }
                // A failed step returns to startMarker, the position taken before the jump lift,
                // and reports Movement.none.
                transform.position = startMarker;
                character.TriggerMovementEnded(Movement.none, transform.position);
                currentMovement = Movement.none;
            }
            // Every finished step is snapped, then locked for waitBetweenMovements.
            transform.position = adjustPosition(transform.position);
            WaitUntilNextMove();
        }
    }

    [HideInInspector]
    public float waitBetweenMovements = 0.0f;

    /// <summary>
    /// Example: waitBetweenMovements 0.5 at time 10 locks movement until 10.5. A value of zero or
    /// less leaves any current lock unchanged.
    /// </summary>
    public void WaitUntilNextMove()
    {
        if (waitBetweenMovements > 0.0f)
        {
            doNotMoveUntil = Time.time + waitBetweenMovements;
        }
    }

    public void OnCharacterHealthKill(Character.HealthDecrementOperation operation)
    {
        // Any auto-move is cancelled whenever this message arrives, even while the character is
        // still alive.
        SetAutoMoveTowards(null);

        // alive becomes false only when the character itself reports death.
        if (!character.isAlive())
        {
            alive = false;
            if (debug)
            {
                Debug.Log(gameObject.name + " killed!");
            }
        }
    }

    /// <summary>
    /// Clears groundTile directly, without exit events, and restores a non-kinematic rigidbody and
    /// an enabled collider, so the next tile change starts fresh.
    /// </summary>
    public void OnCharacterHealthRevive(Character.HealthIncrementOperation operation)
    {
        if (character.isAlive())
        {
            alive = true;
            isMoving = false;
            groundTile = null;
            if (gOCollider != null)
            {
                gOCollider.enabled = true;
            }
            if (gORigidbody != null)
            {
                gORigidbody.isKinematic = false;
            }
            if (debug)
            {
                Debug.Log(gameObject.name + " revived!");
            }
        }
    }

    /// <summary>
    /// Snaps x and z to the nearest boxSize multiple and keeps y. Negative values mirror positive
    /// ones, and a remainder exactly at half rounds toward zero. With boxSize 10, 16 becomes 20, 15
    /// becomes 10, and -16 becomes -20. boxSize / 2 is integer division, so with boxSize 5 any
    /// remainder above 2 rounds up. While on a moving tile, the position is returned unsnapped.
    /// </summary>
    public Vector3 adjustPosition(Vector3 position)
    {
        if (groundTile != null && groundTile.isMoving)
        {
            return position;
        }
        Vector3 newPostion = new Vector3(position.x, position.y, position.z);
        if (Mathf.Abs(position.x) % boxSize > boxSize / 2)
        {
            newPostion.x = (position.x < 0 ? -1 : 1) * ((Mathf.Floor(Mathf.Abs(position.x) / boxSize) + 1) * boxSize);
        }
        else
        {
            newPostion.x = (position.x < 0 ? -1 : 1) * (Mathf.Floor(Mathf.Abs(position.x) / boxSize) * boxSize);
        }
        if (Mathf.Abs(position.z) % boxSize > boxSize / 2)
        {
            newPostion.z = (position.z < 0 ? -1 : 1) * ((Mathf.Floor(Mathf.Abs(position.z) / boxSize) + 1) * boxSize);
        }
        else
        {
            newPostion.z = (position.z < 0 ? -1 : 1) * (Mathf.Floor(Mathf.Abs(position.z) / boxSize) * boxSize);
        }
        if (!newPostion.Equals(position) && debug)
        {
            Debug.Log(gameObject.name + " position adjusted from " + position + " to " + newPostion);
        }
        return newPostion;
    }

    /// <summary>
    /// none means no step, and moveTo and moveToTile refuse it.
    /// </summary>
    public enum Movement { none, front, back, left, right };
}
