/*
 * Gives the assigned paste transform's world position, or this object's own position when none is
 * set.
 */
using UnityEngine;

public class PrefabsSceneGetPastePosition : MonoBehaviour
{
    public Transform pastePositionTransform;

    public Vector3 GetPastePosition()
    {
        if (pastePositionTransform != null)
        {
            return pastePositionTransform.position;
        }

        return transform.position;
    }
}
