/*
 * Combines two SwitchOnOffHandler switches into per-switch events and both-on events. Each public
 * switch call snapshots the previous states with PreEvaluate, drives the handler, and then calls
 * Evaluate. Evaluate reads the handlers' isOn values, fires on or off events for each switch that
 * changed, fires the all-on or all-off event when their conjunction changed, and then fires one
 * changed event. Update repeats the snapshot and evaluation every quarter second, so changes made
 * directly on the handlers are also noticed.
 */
using UnityEngine;
using UnityEngine.Events;

public enum SequenceWrap
{
    Once = 0,
    PingPong = 1,
    Loop = 2,
    ClampForever = 3
};

[System.Serializable]
public class SwitchOnOff2Handler : MonoBehaviour
{
    [HideInInspector]
    public bool isOn;
    [HideInInspector]
    public bool isOn1;
    [HideInInspector]
    public bool isOn2;

    public SwitchOnOffHandler onOffHandler1;
    public SwitchOnOffHandler onOffHandler2;

    [Header("-------------------")]
    public UnityEvent OnSwitchOnAllEvents;

    public UnityEvent OnSwitchOffAllEvents;

    [Header("-------------------")]
    public UnityEvent OnSwitchOn1Events;

    public UnityEvent OnSwitchOff1Events;

    [Header("-------------------")]
    public UnityEvent OnSwitchOn2Events;

    public UnityEvent OnSwitchOff2Events;

    [Header("-------------------")]
    public UnityEvent OnChangedEvents;

    /// <summary>
    /// Time after which Update polls the handlers again. The initial 0 makes the first Update check
    /// at once.
    /// </summary>
    private float newCheck = 0;

    private bool wasOnAll = false;

    private bool wasOn1 = false;
    private bool wasOn2 = false;

    void Update()
    {
        if (Time.time > newCheck)
        {
            // Because PreEvaluate runs just before Evaluate, a poll reports only changes since the
            // last evaluation, whether they came from the switch methods or from the handlers
            // directly.
            newCheck = Time.time + .25f;
            PreEvaluate();
            Evaluate();
        }
    }

    #region ---------------------------------- SWITCH ONE ON
    public void SwitchOn1()
    {
        // The snapshot has to come before the handler call. Without it, Evaluate would compare
        // against stale previous values and could fire the same events again.
        PreEvaluate();
        onOffHandler1.SwitchOn();
        Evaluate();
    }
    public void SwitchOff1()
    {
        PreEvaluate();
        onOffHandler1.SwitchOff();
        Evaluate();
    }
    public void Toggle1()
    {
        PreEvaluate();
        onOffHandler1.Toggle();
        Evaluate();
    } 
    #endregion 

    #region ---------------------------------- SWITCH TWO ON
    public void SwitchOn2()
    {
        PreEvaluate();
        onOffHandler2.SwitchOn();
        Evaluate();
    }
    public void SwitchOff2()
    {
        PreEvaluate();
        onOffHandler2.SwitchOff();
        Evaluate();
    }
    public void Toggle2()
    {
        PreEvaluate();
        onOffHandler2.Toggle();
        Evaluate();
    }
    #endregion

    private void PreEvaluate()
    {
        wasOnAll = isOn;
        wasOn1 = isOn1;
        wasOn2 = isOn2;
    }

    private void Evaluate()
    {
        isOn1 = onOffHandler1.isOn;
        isOn2 = onOffHandler2.isOn;

        // For example, switching handler 2 on while handler 1 is already on fires
        // OnSwitchOn2Events, then OnSwitchOnAllEvents, then OnChangedEvents once.
        isOn = isOn1  && isOn2;

        // changed makes OnChangedEvents run at most once per evaluation, after all other events.
        // Off events fire before on events, and per-switch events fire before the combined ones.
        var changed = false;

        //OFF 1 -----
        if (wasOn1 && !isOn1)
        {
            OnSwitchOff1Events.Invoke();
            changed = true;
        }

        //OFF 2 -----
        if (wasOn2 && !isOn2)
        {
            OnSwitchOff2Events.Invoke();
            changed = true;
        }

        //ON 1 -----
        if (!wasOn1 && isOn1)
        {
            OnSwitchOn1Events.Invoke();
            changed = true;
        }

        //ON 2 -----
        if (!wasOn2 && isOn2)
        {
            OnSwitchOn2Events.Invoke();
            changed = true;
        }

        //ALL -----
        if (wasOnAll && !isOn)
        {
            OnSwitchOffAllEvents.Invoke();
            changed = true;
        }
        else if (!wasOnAll && isOn)
        {
            OnSwitchOnAllEvents.Invoke();
            changed = true;
        }

        if(changed)
        {
            OnChangedEvents.Invoke();
        }
    }

}
