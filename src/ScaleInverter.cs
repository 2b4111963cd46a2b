/*
 * Flips the sign of the selected local scale axes every ticksPerFrame+1 Update calls while
 * unpaused, mirroring the target back and forth. The target defaults to this transform in Start.
 */
using UnityEngine;

public class ScaleInverter : MonoBehaviour
{
    public Transform targetTransform;
    public bool invertX = true;
    public bool invertY;
    public bool invertZ;
    public bool paused = false;
    public int ticksPerFrame = 20;
    protected int currentTick = -1;

    public void Pause()
    {
        paused = true;
    }

    public void Play()
    {
        paused = false;
    }

    public void Start()
    {
        if (targetTransform == null)
        {
            targetTransform = transform;
        }
    }

    void Update()
    {
        if (!paused)
        {
            if (ticksPerFrame <= currentTick)
            {
                currentTick = 0;
                // localScale is a Vector3 value, so the axes are changed on a copy and written
                // back as a whole. With only invertX set, (1,1,1) becomes (-1,1,1) and then turns
                // back.
                var scale = targetTransform.localScale;

                if (invertX)
                {
                    scale.x *= -1;
                }
                if (invertY)
                {
                    scale.y *= -1;
                }
                if (invertZ)
                {
                    scale.z *= -1;
                }

                targetTransform.localScale = scale;
            }
            else
            {
                currentTick++;
            }
        }
    }
}
