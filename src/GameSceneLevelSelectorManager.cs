/*
 * Runs the level-selection map: the map object moves under a camera to pan, pinch gestures change
 * zoom, hovering animates level buttons, and a short tap opens an unlocked level or recenters the
 * map on empty space. Start gathers every MapZone and jumps the map to the zone holding bestLevel,
 * shows the necromancer below best level 25 and schedules a repeating laugh. Update reads input
 * each frame; drags and taps write a clamped goal into mapPosition and clear isMapSet, and the end
 * of Update lerps the map toward that goal until within one unit. DisableTouch stops drags and
 * taps but not hover or zoom.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using LeChuckAPI;
using LeChuckAPI.Ad;

public class GameSceneLevelSelectorManager : GameSceneManager {
  public CameraPointController mainCamera;
  [HideInInspector]
  public MapZone[] allMapZones;

  /// <summary>
  /// True from press to release; while set, Update pans instead of checking zoom.
  /// </summary>
  bool isMouseDown;
  private Vector3 startDrag;
  private Vector3 lastDragPosition;
  /// <summary>
  /// Map position at the press; checkDrag adds the whole drag offset to it.
  /// </summary>
  private Vector3 startDragMapPosition;
  public GameObject mapObject;
  public SpriteRenderer mapBG;
  
  /// <summary>
  /// Goal of the easing in Update, meaningful only while isMapSet is false.
  /// </summary>
  protected Vector3 mapPosition;

  public SceneFader sceneFader;
  public GameObject necromancer;

  protected GameObject lastObjectHover;
  protected bool isMapSet = true;
  /// <summary>
  /// Bounds applied by ClampPosition to x and y; z is left untouched.
  /// </summary>
  public float minX = -2f;
  public float maxX = 2f;
  public float minY = -3f;
  public float maxY = 3f;
  protected bool touchEnabled = true;

  Vector2 curDist = new Vector2 (0f, 0f);
  Vector2 prevDist = new Vector2 (0f, 0f);

  public override void Start() {
    base.Start();
    GameManager.Instance.displayedDialogues.Reset();
    Time.timeScale = 1; // Fix to avoiding freezing in editor
    // Find the objects in the stage
    allMapZones = FindObjectsOfType(typeof (MapZone)) as MapZone[];
    
    FindAndGoToCurrentZone();
    if (GameManager.Instance.bestLevel >= 25) {
      necromancer.SetActive(false);
    } else {
      necromancer.SetActive(true);
    }
    // Invoked by name: first after 3 seconds, then every 10, so renaming PlayLaughs silently stops
    // it.
    InvokeRepeating("PlayLaughs", 3, 10);
  }

  protected void FindAndGoToCurrentZone() {
    MapZone currentZone = null;
    if (allMapZones != null) {
      foreach (MapZone mapZone in allMapZones) {
        // Zones with a zero bound are skipped and the first match wins; a best level of 7 picks a
        // zone covering 5 to 9.
        if (mapZone.minLevel > 0 && mapZone.maxLevel > 0 &&
          GameManager.Instance.bestLevel >= mapZone.minLevel && GameManager.Instance.bestLevel <= mapZone.maxLevel) {
          currentZone = mapZone;
          break;
        }
      }
      if (currentZone != null) {
        Vector3 zonePosition = currentZone.gameObject.transform.position;
        if (currentZone.name == "SamZone") {
          mainCamera.SetZoom(5.5f);
        }
        // The map goes to the negated zone position read before the move, so a zone at (3, -2, 0)
        // puts the map at (-3, 2, 0), without ClampPosition.
        mapObject.transform.position = -zonePosition;
        isMapSet = true;
      } else {
        // With no matching zone the camera shows the whole map at maximum zoom.
        mainCamera.SetZoom(mainCamera.maxZoom);
      }
    }
  }

  void Update() {
    CheckHover(Input.mousePosition);
    // Two touches only ever pinch; dragging and tapping wait until one or no touch remains.
    if (Input.touchCount == 2) {
      CheckZoom();
    } else {
      if (!isMouseDown) {
        CheckZoom();
        if (Input.GetMouseButtonDown(0) && Input.touchCount <= 1) {
          isMouseDown = true;
          startDrag = Input.mousePosition; // Save the starting point of the drag
          startDragMapPosition = mapObject.transform.position;
          // An infinite last position makes the first distance check pass once the pointer moves
          // more than 5 pixels from the press.
          lastDragPosition = Vector3.positiveInfinity;
        }
      }
      if (isMouseDown && Input.touchCount <= 1) {
        float dragFromStart = Vector3.Distance(startDrag, Input.mousePosition);
        float dragFromLast = Vector3.Distance(lastDragPosition, Input.mousePosition);
        // Both gaps must exceed 5 pixels, so small jitters neither start a pan nor recompute it
        // every frame.
        if (dragFromStart > 5 && dragFromLast > 5) {
          checkDrag(startDrag, Input.mousePosition);
          lastDragPosition = Input.mousePosition;
        }

        if (Input.GetMouseButtonUp(0)) {
          isMouseDown = false;
          dragFromStart = Vector3.Distance(startDrag, Input.mousePosition);
          // A release within 5 pixels of the press counts as a tap; a longer drag just ends.
          if (dragFromStart <= 5) {
            checkTouch(Input.mousePosition);
          }
        }
      }
    }
    if (!this.isMapSet) {
      float distance = Vector3.Distance(mapObject.transform.position, mapPosition);
      if (distance <= 1) {
        this.isMapSet = true;
      }
      // Moves 5 times fixedDeltaTime of the remaining gap per frame, 10 percent with a
      // fixedDeltaTime of 0.02.
      mapObject.transform.position = Vector3.Lerp(mapObject.transform.position, mapPosition, 5f * Time.fixedDeltaTime);
    }
  }

  protected void CheckZoom() {
    bool zoomOut = false;
    bool zoomIn = false;
    if (debug) {
      Debug.Log("Checking zoom mobile");
    }
    // Without exactly two touches nothing changes here apart from the debug log.
    if (Input.touchCount == 2) {
      // If two touches are active and both of them are moving
      if (Input.GetTouch(0).phase == TouchPhase.Moved && Input.GetTouch(1).phase == TouchPhase.Moved) {
        Touch touch0 = Input.GetTouch(0);
        Touch touch1 = Input.GetTouch(1);

        // Get current distance between finger touches
        curDist = touch0.position - touch1.position;
        // Get previous distance between finger touches by subtracting the touch delta (movement) from the current position
        prevDist = (touch0.position - touch0.deltaPosition) - (touch1.position - touch1.deltaPosition);

        float dblTouchDist = curDist.magnitude - prevDist.magnitude;

        // Fingers drawing together give a negative difference and zoom out; spreading, or no
        // change, zooms in.
        if (dblTouchDist < 0) {
          zoomOut = mainCamera.ZoomOut();
        } else {
          zoomIn = mainCamera.ZoomIn();
        }
      }
    }

    if (zoomOut) {
      // After zooming out the map is nudged one zoomStep toward the origin on each axis, and any
      // easing in progress stops.
      Vector3 currentMapPosition = mapObject.transform.position;
      if (currentMapPosition.x > 0) {
        mapObject.transform.position += mainCamera.zoomStep * Vector3.left;
      } else {
        mapObject.transform.position += mainCamera.zoomStep * Vector3.right;
      }
      if (currentMapPosition.y > 0) {
        mapObject.transform.position += mainCamera.zoomStep * Vector3.down;
      } else {
        mapObject.transform.position += mainCamera.zoomStep * Vector3.up;
      }
      isMapSet = true;
    } else if (zoomIn) {
      Vector3 worldPoint = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
      // After zooming in, the map shifts so the side where the pointer lies moves toward the
      // centre: a pointer at positive x moves the map left.
      if (worldPoint.x > 0) {
        mapObject.transform.position += mainCamera.zoomStep * Vector3.left;
      } else {
        mapObject.transform.position += mainCamera.zoomStep * Vector3.right;
      }
      if (worldPoint.y > 0) {
        mapObject.transform.position += mainCamera.zoomStep * Vector3.down;
      } else {
        mapObject.transform.position += mainCamera.zoomStep * Vector3.up;
      }
      isMapSet = true;
    }
  }

  protected void checkDrag(Vector3 startDragMousePosition, Vector3 currentDragMousePosition) {
    if (!touchEnabled) {
      return;
    }

    // Get the touched position on the play surface
    Vector3 worldStartPoint = Camera.main.ScreenToWorldPoint(new Vector3(startDragMousePosition.x, startDragMousePosition.y, 0));
    Vector3 worldCurrentPoint = Camera.main.ScreenToWorldPoint(new Vector3(currentDragMousePosition.x, currentDragMousePosition.y, 0));
    // The offset is always measured from the original press point, not the previous frame, and is
    // added to the map position at the press.
    Vector3 dragOffset = worldCurrentPoint - worldStartPoint;
    // Map at (1, 0) dragged by a world offset of (2, 0.5) gives (3, 0.5), clamped with maxX 2 to
    // (2, 0.5).
    mapPosition = ClampPosition(startDragMapPosition + dragOffset);
    this.isMapSet = false;
  }

  protected void checkTouch(Vector3 mousePosition) {
    if (!touchEnabled) {
      return;
    }

    RaycastHit hitInfo;
    Ray ray = Camera.main.ScreenPointToRay(mousePosition);
    // Only 3D colliders are hit; blocked level buttons play the click animation but do not load a
    // level.
    if (Physics.Raycast(ray, out hitInfo)) {
      GameObject objectHit = hitInfo.transform.gameObject;
      Animator animController = objectHit.GetComponent<Animator>();
      if (animController != null) {
        animController.SetTrigger("click");
      }
      if (objectHit.tag == "Level") {
        if (debug) {
          Debug.Log("Hit on level button " + objectHit.name);
        }
        LevelButton levelButton = objectHit.GetComponent<LevelButton>();
        if (levelButton != null && levelButton.IsActive()) {
          GameManager.Instance.audioManager.PlaySound("tick");
          Select(levelButton.level);
        }
      }
    } else {
      Vector3 worldMousePosition = Camera.main.ScreenToWorldPoint(new Vector3(mousePosition.x, mousePosition.y, 0));
      // The tap point relative to the map is clamped and then negated: map at origin, tap at (1.5,
      // -1) gives a goal of (-1.5, 1).
      mapPosition = -ClampPosition(worldMousePosition - mapObject.transform.position);
      mapPosition.z = 0;
      this.isMapSet = false;
    }
  }

  void CheckHover(Vector3 mousePosition) {
    RaycastHit hitInfo;
    Ray ray = Camera.main.ScreenPointToRay (mousePosition);
    Animator animController = null;
    // The previous hover flag is cleared whenever the ray hits anything; only a Level-tagged hit
    // becomes the new hover object.
    if (lastObjectHover != null) {
      animController = lastObjectHover.GetComponent<Animator>();
    }
    if (Physics.Raycast (ray, out hitInfo)) {
      if (animController != null) {
        animController.SetBool("hover", false);
      }
      GameObject objectHit = hitInfo.transform.gameObject;
      if (objectHit.tag == "Level") {
        lastObjectHover = objectHit;
        animController = lastObjectHover.GetComponent<Animator>();
        if (animController != null) {
          animController.SetBool("hover", true);
        }
      }
    } else {
      if (lastObjectHover != null) {
        animController = lastObjectHover.GetComponent<Animator>();
        if (animController != null) {
          animController.SetBool("hover", false);
        }
      }
      lastObjectHover = null;
    }
  }

  public void Select(Level level) {
    if (debug) {
      Debug.Log("Switching to level " + level.name);
    }
    // The Level asset's name doubles as the scene name to load.
    this.sceneFader.FadeTo(level.name);
  }

  // Used by required BackToMenu button
  public void BackToMenu() {
    this.sceneFader.FadeTo("MainMenu");
  }

  protected Vector3 ClampPosition(Vector3 position) {
    Vector3 newPosition = position;
    newPosition.x = Mathf.Clamp(position.x, this.minX, this.maxX);
    newPosition.y = Mathf.Clamp(position.y, this.minY, this.maxY);

    return newPosition;
  }

  public void DisableTouch() {
    this.touchEnabled = false;
  }

  protected void PlayLaughs() {
    GameManager.Instance.audioManager.PlaySound("risa_maligna");
  }
}
