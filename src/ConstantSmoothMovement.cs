/*
 * Moves the target's local position back and forth along positiveDisplacement, easing from a start
 * point to start plus displacement and negating the offset on each arrival, so the object
 * oscillates between two points. Update acts only when unpaused, past any wait and active. A
 * coarse timer gates DoApplyConstantMovement, which starts a new leg only after the previous one
 * has ended. UpdateConstantMovement interpolates the current leg every frame. After each leg a
 * wait of waitOnDestination seconds begins.
 */
using UnityEngine;

public class ConstantSmoothMovement : MonoBehaviour
{
    protected Transform targetTransform;

    /// <summary>
    /// Null while no leg is in progress, and UpdateConstantMovement does nothing then.
    /// </summary>
    protected Vector3? displacementDestination = null;

    public float waitOnDestination = 0;
    protected float waitUntil = 0f;

    public bool smoothStep = true;
    public float displacementTimerSeconds = 1f;
    public float displacementOffsetSeconds = .5f;

    public float displacementTime = 1f;

    public Vector3 positiveDisplacement = new Vector3(0, 0, 0);
    /// <summary>
    /// NegativeInfinity marks that Update has not yet seeded the timer with
    /// displacementOffsetSeconds.
    /// </summary>
    private float timerTime = float.NegativeInfinity;

    protected Vector3 startPosition;
    protected float startMovementTime;

    protected bool destinationReached = true;

    public bool paused;

    private bool isPositive = true;

    public void Pause()
    {
        paused = true;
    }

    public void Play()
    {
        paused = false;
    }

    private void DoApplyConstantMovement()
    {
        // Each new leg starts from the current local position, so legs chain. With
        // positiveDisplacement (0,2,0) the object rises 2, and the negated offset then brings it
        // back down 2.
        if (waitUntil <= Time.time)
        {
            if (destinationReached)
            {
                destinationReached = false;
                displacementDestination = targetTransform.localPosition + positiveDisplacement;
                startMovementTime = Time.time;
                startPosition = targetTransform.localPosition;
            }
        }
    }

    private void UpdateConstantMovement()
    {
        if (displacementDestination != null)
        {
            var progress = 1f;
            if (displacementTime > 0)
            {
                // Progress is elapsed seconds over displacementTime, clamped to 1 below. A zero or
                // negative displacementTime jumps straight to the destination.
                progress = ((Time.time - startMovementTime) / displacementTime);
            }

            if (progress > 1)
            {
                progress = 1;
            }

            if (smoothStep)
            {
                // SmoothStep keeps the endpoints 0 and 1 and only eases the values in between, so
                // the arrival check below still fires.
                progress = Mathf.SmoothStep(0f, 1f, progress);
            }

            targetTransform.localPosition = Vector3.Lerp(startPosition, (Vector3)displacementDestination, progress);

            // On arrival the leg is cleared and the offset flipped, so the next leg heads back
            // toward the start.
            if (progress >= 1)
            {
                displacementDestination = null;
                destinationReached = true;
                positiveDisplacement = -positiveDisplacement;
                isPositive = !isPositive;
                waitUntil = Time.time + waitOnDestination;
            }
        }
    }

    void Start()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        if (targetTransform == null)
        {
            targetTransform = transform;
        }
    }

    void Update()
    {
        if (!paused)
        {
            if (waitUntil <= Time.time)
            {
                if (isActiveAndEnabled)
                {
                    if (displacementTimerSeconds > 0)
                    {
                        if (timerTime == float.NegativeInfinity)
                        {
                            timerTime = Time.time + displacementOffsetSeconds;
                        }

                        // A leg is only requested once more than displacementTimerSeconds have
                        // passed since timerTime. With timer 1 and offset .5 seeded at t=0,
                        // timerTime is 0.5 and the first request comes after t=1.5. When
                        // displacementTimerSeconds is zero or less, no leg is ever started.
                        if (timerTime < Time.time - displacementTimerSeconds)
                        {
                            timerTime = Time.time;

                            DoApplyConstantMovement();
                        }
                    }

                    UpdateConstantMovement();
                }
            }
        }
    }

    /// <summary>
    /// Draws the current world position and that position plus positiveDisplacement, and uses this
    /// transform while Start has not yet set targetTransform.
    /// </summary>
    void OnDrawGizmos()
    {
        Vector3 origin;
        Vector3 destination;

        if (targetTransform == null)
        {
            origin = transform.position;
            destination = transform.position;
        }
        else
        {
            origin = targetTransform.position;
            destination = targetTransform.position;
        }

        destination += positiveDisplacement;

        Gizmos.color = Color.cyan;
        Gizmos.DrawSphere(origin, 2f);
        Gizmos.DrawLine(origin, destination);
        Gizmos.DrawSphere(destination, 3f);
    }
}
