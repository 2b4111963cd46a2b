/*
 * Turns trigger enter and exit contacts into SendMessage calls that carry the other Collider,
 * filtered by the other object's tag. A set target receives the message. Otherwise it goes to this
 * object and each of its ancestors. Receivers are optional.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProximitySensor : MonoBehaviour
{
    [Header("GameObject to trigger (opt.)")]
    [Tooltip("If present, the message will be sent to the GameObject. If empty, the message will be sent to all ancestors.")]
    public GameObject target;

    [Header("Collision tags (empty for any tag)")]
    public List<string> collisionTags;

    [Space]
    public bool debugToConsole = false;

    [Header("Target method names")]
    public string onEnterMethod = "ProximitySensorEnter";
    public string onExitMethod = "ProximitySensorExit";

    void OnTriggerEnter(Collider other)
    {
        // An empty method name turns off the enter notification.
        if (onEnterMethod.Length > 0)
        {
            // An empty tag list accepts any collider. Otherwise the other object's tag must equal
            // one of the entries exactly.
            if (collisionTags.Count == 0 || collisionTags.Contains(other.gameObject.tag))
            {
                if (debugToConsole)
                {
                    print("ProximitySensor " + name + ": Trigger " + onEnterMethod + " | " + other.name);
                }

                if (target != null)
                {
                    target.SendMessage(onEnterMethod, other, SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    SendMessageUpwards(onEnterMethod, other, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    /// <summary>
    /// Uses the same tag filter and routing as OnTriggerEnter, so exits reach the same receivers as
    /// the matching enters while the settings stay unchanged.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        if (onExitMethod.Length > 0)
        {
            if (collisionTags.Count == 0 || collisionTags.Contains(other.gameObject.tag))
            {
                if (debugToConsole)
                {
                    print("ProximitySensor " + name + ": Trigger " + onExitMethod + " | " + other.name);
                }

                if (target != null)
                {
                    target.SendMessage(onExitMethod, other, SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    SendMessageUpwards(onExitMethod, other, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }
}
