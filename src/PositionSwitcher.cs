/*
 * Jumps the target's world position by positiveDisplacement every ticksPerFrame+1 Update calls and
 * then negates the offset, so the object alternates between two spots.
 */
using UnityEngine;

public class PositionSwitcher : MonoBehaviour
{
    public Transform targetTransform;
    public bool paused = false;
    public Vector3 positiveDisplacement = new Vector3(20f, 0f, 0f);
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
                // With (20,0,0) the object moves +20 in x, and the negated offset then moves it
                // -20 back to where it started.
                targetTransform.position += positiveDisplacement;
                positiveDisplacement = -positiveDisplacement;
            }
            else
            {
                currentTick++;
            }
        }
    }
}
