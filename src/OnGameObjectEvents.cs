/*
 * Exposes Start, OnEnable and OnDisable as UnityEvents wired in the inspector. The enable event
 * can be deferred to the end of the frame through a coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class OnGameObjectEvents : MonoBehaviour
{
    public UnityEvent OnStartEvents;

    public bool OnEnableNextFrame = false;
    public UnityEvent OnEnableEvents;
    public UnityEvent OnDisableEvents;

    void Start()
    {
        OnStartEvents.Invoke();
    }

    private void OnEnable()
    {
        if (OnEnableNextFrame)
        {
            StartCoroutine(InvokeOnEnable());
        }
        else
        {
            OnEnableEvents.Invoke();
        }
    }

    private void OnDisable()
    {
        OnDisableEvents.Invoke();
    }

    /// <summary>
    /// If the GameObject is deactivated before the end of the frame, the coroutine stops with it
    /// and the enable event is skipped.
    /// </summary>
    IEnumerator InvokeOnEnable()
    {
        //wait for endOfFrame
        yield return new WaitForEndOfFrame();

        OnEnableEvents.Invoke();

        yield return null;
    }
}
