/*
 * Rotates a target transform, which defaults to this object's own transform in Start, by a fixed
 * Euler step once every ticksPerFrame+1 Update calls while unpaused and active. The step is
 * counted in frames, not seconds, so the rotation speed follows the frame rate.
 */
using UnityEngine;

public class ConstantRotation : MonoBehaviour
{
    public Transform targetTransform;
    public float rotationX = 0f;
    public float rotationY = 0f;
    public float rotationZ = 0f;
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
        if (!paused && gameObject.activeInHierarchy && enabled)
        {
            // currentTick starts at -1, so with ticksPerFrame 20 the first rotation happens on the
            // 22nd Update and then on every 21st.
            if (ticksPerFrame <= currentTick)
            {
                currentTick = 0;
                targetTransform.Rotate(new Vector3(rotationX, rotationY, rotationZ));
            }
            else
            {
                currentTick++;
            }
        }
    }
}
