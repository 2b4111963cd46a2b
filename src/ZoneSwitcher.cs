/*
 * Bridges zone triggers to scene changes: each open or close handler logs, shows or hides the
 * matching arrow object and invokes its UnityEvent. Opening a zone hides its arrow and closing it
 * shows it again. The character handlers move the entering character under the front, mid or back
 * zone object, so the character then follows that zone's transform. The interzone handlers only
 * log and forward their events.
 */
using UnityEngine;
using UnityEngine.Events;

public class ZoneSwitcher : MonoBehaviour
{
    public bool debug;
    public GameObject BackArrow;
    public GameObject FrontArrow;
    public GameObject ZoneFront;
    public GameObject ZoneMid;
    public GameObject ZoneBack;

    [Header("BACK")]
    public UnityEvent OnOpenZoneBack;
    public UnityEvent OnCloseZoneBack;

    [Header("FRONT")]
    public UnityEvent OnOpenZoneFront;
    public UnityEvent OnCloseZoneFront;

    [Header("INTERZONE")]
    public UnityEvent OnInterZoneEnter;
    public UnityEvent OnInterZoneExit;

    /// <summary>
    /// Prefixes messages with the object's name so several switchers in one scene can be told apart
    /// in the log.
    /// </summary>
    protected void Log(string msg)
    {
        if (debug)
        {
            Debug.Log("ZoneSwitcher " + this.gameObject.name + ": " + msg);
        }
    }

    /// <summary>
    /// The arrow is updated before listeners run, so listeners already see it hidden.
    /// </summary>
    public void TriggerOnOpenZoneBack()
    {
        Log("TriggerOnOpenZoneBack");
        BackArrow.SetActive(false);
        OnOpenZoneBack.Invoke();
    }

    public void TriggerOnCloseZoneBack()
    {
        Log("TriggerOnCloseZoneBack");
        BackArrow.SetActive(true);
        OnCloseZoneBack.Invoke();
    }

    public void TriggerOnOpenZoneFront()
    {
        Log("TriggerOnOpenZoneFront");
        FrontArrow.SetActive(false);
        OnOpenZoneFront.Invoke();
    }

    public void TriggerOnCloseZoneFront()
    {
        Log("TriggerOnCloseZoneFront");
        FrontArrow.SetActive(true);
        OnCloseZoneFront.Invoke();
    }

    public void TriggerOnInterZoneEnter()
    {
        Log("TriggerOnInterZoneEnter");
        OnInterZoneEnter.Invoke();
    }

    public void TriggerOnInterZoneExit()
    {
        // The logged text omits the "Trigger" prefix used by the other handlers.
        Log("OnInterZoneExit");
        OnInterZoneExit.Invoke();
    }

    /// <summary>
    /// Events without a character are ignored, and nothing happens when ZoneFront is unassigned.
    /// </summary>
    public void TriggerOnCharacterZoneFrontEnter(TileEvent tileEvent)
    {
        if (tileEvent.character != null)
        {
            Log("Character enters front");
            if (ZoneFront != null)
            {
                // Assigning transform.parent keeps the character's world position; only its parent
                // changes, so later moves of the zone carry the character along.
                tileEvent.character.gameObject.transform.parent = ZoneFront.gameObject.transform;
            }
        }
    }
    
    public void TriggerOnCharacterZoneMidEnter(TileEvent tileEvent)
    {
        if (tileEvent.character != null)
        {
            Log("Character enters mid");
            if (ZoneMid != null)
            {
                tileEvent.character.gameObject.transform.parent = ZoneMid.gameObject.transform;
            }
        }
    }

    public void TriggerOnCharacterZoneBackEnter(TileEvent tileEvent)
    {
        if (tileEvent.character != null)
        {
            Log("Character enters back");
            if (ZoneBack != null)
            {
                tileEvent.character.gameObject.transform.parent = ZoneBack.gameObject.transform;
            }
        }
    }
    
}
