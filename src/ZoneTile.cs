/*
 * Turns trigger contacts from objects in collisionLayers into TileEvent enter and exit events for
 * a tile identified by uid. Each contact first goes straight to an attached, active TileDamage
 * when the event has a character. After triggerDelayTime, a coroutine passes the event to every
 * registered listener with its filter and to the tile's own TileEventListener, but only if the
 * character is present and alive at that point. The tile also forwards lock, unlock, hide and show
 * calls to its related ground tiles, skipping empty slots. The component also runs in edit mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
[SelectionBase]
public class ZoneTile : MonoBehaviour
{
    protected GUIStyle labelUidStyle;
    protected Color gizmoColorListeners = new Color(255,0,0,.25f);
    protected Color gizmoColorRelatedGroundTiles = new Color(0,0,255,.25f);
    protected Color gizmoColorText = new Color(0,0,50,1);
    public bool debug;

    public string uid = string.Empty;

    /// <summary>
    /// Seconds between a contact and delivery to listeners.
    /// </summary>
    public float triggerDelayTime = .15f;

    [SerializeField]
    protected List<TileEventListener.TileEventListenerWithFilters> eventListeners = new List<TileEventListener.TileEventListenerWithFilters>();
    
    public LayerMask collisionLayers;

    [HideInInspector]
    public TileDamage damage;

    [SerializeField]
    protected GroundTile[] relatedGroundTiles;

    protected TileEventListener selfEventListener;

    public void Start()
    {
        // The label style is built only in the editor, so labelUidStyle stays null in a built
        // player.
        if (Application.isEditor)
        {
            labelUidStyle = new GUIStyle();
            labelUidStyle.fontSize = 15;
            labelUidStyle.normal.textColor = gizmoColorText;
            labelUidStyle.alignment = TextAnchor.MiddleCenter;
        }
        
        // Both components are looked up once here. A TileEventListener added later is not picked
        // up.
        selfEventListener = GetComponent<TileEventListener>();

        damage = GetComponent<TileDamage>();
    }

    public GroundTile FirstRelatedGroundTile()
    {
        // Returns null for an empty array and otherwise returns the first slot as it is, which may
        // itself be null.
        if (relatedGroundTiles.Length > 0)
        {
            return relatedGroundTiles[0];
        }

        return null;
    }

    public void LockRelatedGroundTiles()
    {
        foreach (var groundTile in relatedGroundTiles)
        {
            if (groundTile != null)
            {
                groundTile.Lock();
            }
        }
    }

    public void UnlockRelatedGroundTiles()
    {
        foreach (var groundTile in relatedGroundTiles)
        {
            if (groundTile != null)
            {
                groundTile.Unlock();
            }
        }
    }

    public void HideRelatedGroundTiles()
    {
        foreach (var groundTile in relatedGroundTiles)
        {
            if (groundTile != null)
            {
                groundTile.SetInvisible();
            }
        }
    }

    public void ShowRelatedGroundTiles()
    {
        foreach (var groundTile in relatedGroundTiles)
        {
            if (groundTile != null)
            {
                groundTile.SetVisible();
            }
        }
    }

    public void RemoveEventListener(TileEventListener.TileEventListenerWithFilters eventListener)
    {
        eventListeners.Remove(eventListener);
    }

    public void AddEventListener(TileEventListener.TileEventListenerWithFilters eventListener)
    {
        // Removing first means this method never adds a listener twice, and a re-added listener
        // moves to the end of the list so it fires last.
        eventListeners.Remove(eventListener);
        eventListeners.Add(eventListener);
    }

    protected void TriggerTileEvent(TileEvent tileEvent)
    {
        StartCoroutine(TriggerTileEventCoroutine(tileEvent, triggerDelayTime));
    }

    protected IEnumerator TriggerTileEventCoroutine(TileEvent tileEvent, float delayTime)
    {
        // WaitForSeconds uses scaled time. A character that is missing or no longer alive after
        // the wait gets no listener delivery.
        yield return new WaitForSeconds(delayTime);

        if(tileEvent.character && tileEvent.character.isAlive())
        {
            foreach (var tileEventListenerWithFilter in eventListeners)
            {
                // Null entries and entries without a listener are skipped, and each listener
                // receives its own filter.
                if (tileEventListenerWithFilter != null && tileEventListenerWithFilter.eventListener != null)
                {
                    tileEventListenerWithFilter.eventListener.TriggerTileEvent(tileEvent, tileEventListenerWithFilter.eventFilter);
                }
            }

            if (selfEventListener != null)
            {
                selfEventListener.AutoTriggerTileEvent(tileEvent);
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // The mask stays the same after OR-ing in the other object's layer bit only if that bit is
        // already set. For example, mask 0b1010 accepts layers 1 and 3 but not layer 2.
        if((collisionLayers  == (collisionLayers | (1 << other.gameObject.layer))))
        {
            if (debug)
            {
                print(gameObject.name + " entered collision with " + other.gameObject.name);
            }

            var tileEvent = TileEvent.NewEnterEvent(uid, this.gameObject, other.gameObject);

            // Damage reacts immediately, ahead of the delayed listener delivery, and only when the
            // event resolved a character.
            if (tileEvent.character != null)
            {
                if (damage != null && damage.isActiveAndEnabled && damage != null)
                {
                    damage.TriggerEnter(tileEvent);
                }
            }

            // Delivery is queued even without a character, but the coroutine drops such an event
            // after the delay.
            TriggerTileEvent(tileEvent);
        }
    }

    /// <summary>
    /// Exit handling mirrors entry, using the exit event and TileDamage.TriggerExit.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        if ((collisionLayers == (collisionLayers | (1 << other.gameObject.layer))))
        {
            if (debug)
            {
                print(gameObject.name + " left collision with " + other.gameObject.name);
            }

            var tileEvent = TileEvent.NewExitEvent(uid, this.gameObject, other.gameObject);

            if (tileEvent.character != null)
            {
                if (damage != null && damage.isActiveAndEnabled && damage != null)
                {
                    damage.TriggerExit(tileEvent);
                }
            }

            TriggerTileEvent(tileEvent);
        }
    }
}
