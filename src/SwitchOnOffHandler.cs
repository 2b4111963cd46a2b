/*
 * Holds an on/off flag that raises OnSwitchOnEvents or OnSwitchOffEvents only when SwitchOn or
 * SwitchOff actually changes it. Toggle routes through those two methods, and Start fires the on
 * event once if the flag starts true.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

[System.Serializable]
public class SwitchOnOffHandler : MonoBehaviour
{
    public bool isOn = false;

    public UnityEvent OnSwitchOnEvents;
    public UnityEvent OnSwitchOffEvents;

    #region ---------------------------------- ISON OFF ?
    void Start()
    {
        // Starting off fires no off event.
        if (isOn)
        {
            OnSwitchOnEvents.Invoke();
        }
    }

    public virtual void SwitchOn()
    {
        if (!isOn)
        {
            isOn = true;
            OnSwitchOnEvents.Invoke();
        }
    }

    public virtual void SwitchOff()
    {
        if (isOn)
        {
            isOn = false;
            OnSwitchOffEvents.Invoke();
        }
    }

    public virtual void Toggle()
    {
        if (isOn)
        {
            //when true, switch off.
            SwitchOff();
        }
        else
        {
            //when false, switch on.
            SwitchOn();
        }
    }
    #endregion
}
