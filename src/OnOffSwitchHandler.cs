/*
 * Keeps an on/off flag and, only when the flag actually changes, broadcasts a configurable method
 * name to this object and its children, passing itself as the argument. Start applies the default
 * state.
 */
using UnityEngine;

public class OnOffSwitchHandler : MonoBehaviour
{
    protected bool isOn = false;

    [Header("Switched on by default?")]
    public bool defaultSwitchOn = true;

    [Space]
    public string offMethodName = "OnSwitchOff";
    public string onMethodName = "OnSwitchOn";

    #region ---------------------------------- ISON OFF ?
    void Start()
    {
        if (defaultSwitchOn)
        {
            SwitchOn();
        }
        else
        {
            // isOn starts false, so this sends no message at startup.
            SwitchOff();
        }
    }

    public void SwitchOn()
    {
        if (!isOn)
        {
            isOn = true;
            BroadcastMessage(onMethodName, this, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void SwitchOff()
    {
        if (isOn)
        {
            isOn = false;
            BroadcastMessage(offMethodName, this, SendMessageOptions.DontRequireReceiver);
        }
    }
    #endregion
}
