/*
 * Offsets the target's local position from the position captured in Start by a per-axis sine,
 * cosine or tangent of a running time index. Start sets the index to offsetPI times π. Each
 * unpaused Update advances the index by scaled or unscaled frame time, and GetAxisValue then
 * computes x, y and z from it. Stop restores the captured position and pauses.
 */
using UnityEngine;

public class PositionWave : MonoBehaviour
{
    public Transform targetTransform;

    protected Vector3 originLocalPosition;

    public bool paused = false;

    public Axis xAxis;
    public Axis yAxis;
    public Axis zAxis;

    [Header("OFFSET PI. 2 = 1 full rotation (2PI)")]
    public float offsetPI;

    [Header("INDEX FOR CALCULATIONS. Use offsetPI to offset.")]
    public float index;

    public bool unscaledTime;

    [System.Serializable]
    public class Axis
    {
        public Mode mode;

        public Normalization normalization;

        public float amplitude;
        public float speed = 1f;
    }

    public void Update()
    {
        if (!paused)
        {
            if (unscaledTime)
            {
                index += Time.unscaledDeltaTime;
            }
            else
            {
                index += Time.deltaTime;
            }

            var x = GetAxisValue(index, xAxis, AxisType.x);
            var y = GetAxisValue(index, yAxis, AxisType.y);
            var z = GetAxisValue(index, zAxis, AxisType.z);

            targetTransform.localPosition = originLocalPosition + new Vector3(x, y, z);
        }
    }

    public float GetAxisValue(float index, Axis axis, AxisType axisType)
    {
        //getting the movement calculations
        float value = 0;

        // A missing axis or a zero amplitude adds no offset, so that axis stays at its origin.
        if (axis == null || axis.amplitude == 0)
        {
            return value;
        }
        else
        {
            switch (axis.mode)
            {
                case Mode.Sin:
                    // For example, amplitude 2, speed 3 and index 0.5 give 2·sin(1.5) ≈ 1.99.
                    value = axis.amplitude * Mathf.Sin(axis.speed * (index));
                    break;

                case Mode.Cos:
                    value = axis.amplitude * Mathf.Cos(axis.speed * (index));
                    break;

                case Mode.Tan:
                    // Tan grows without bound as its argument nears odd multiples of π/2, so
                    // offsets can spike there.
                    value = axis.amplitude * Mathf.Tan(axis.speed * (index));
                    break;

                default:
                    break;
            }
        }

        switch (axis.normalization)
        {
            case Normalization.normal:
                break;

            case Normalization.abs:
                value = Mathf.Abs(value);
                break;

            case Normalization.positive:
                // For Sin and Cos this shifts the range from [-amplitude, amplitude] to [0,
                // amplitude]. With amplitude 2, a value of -2 gives 0 and 2 gives 2.
                value = (value + axis.amplitude) / 2f;
                break;

            case Normalization.negative:
                // Mirror of positive, mapping into [-amplitude, 0].
                value = -(value + axis.amplitude) / 2f;
                break;

            default:
                break;
        }

        return value;
    }

    public enum Mode
    {
        Sin,
        Cos,
        Tan
    }

    public enum Normalization
    {
        normal,
        abs,
        positive,
        negative,
    }

    public enum AxisType
    {
        x,
        y,
        z
    }

    public void Stop()
    {
        targetTransform.localPosition = originLocalPosition;
        Pause();
    }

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

        // Captured once, so every Update overwrites position changes made elsewhere with this
        // origin plus the wave.
        originLocalPosition = targetTransform.localPosition;

        // offsetPI 0.5 starts the index at π/2, where Sin is at its peak and Cos is zero.
        index = offsetPI * Mathf.PI;
    }
}
