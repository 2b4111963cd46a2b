/*
 * Swaps the MeshFilter's mesh on a frame counter that advances once every ticksPerFrame+1 Update
 * calls and either wraps or bounces within totalFrames. Start builds processedFrames from the
 * filter's starting mesh as keyframe 0, when that option is set, followed by the configured frames
 * in list order. Update compares the counter with the frameNumber of the one pending keyframe.
 * When they match, it applies that keyframe's mesh and moves the keyframe index in the counter's
 * current direction, so keyframes are reached in list order.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeshAnimator : MonoBehaviour
{
    public MeshFilter targetMeshFilter;

    public int ticksPerFrame = 20;

    public int totalFrames = 0;

    public bool boomerang = false;

    public bool loop = true;

    public bool defaultMeshAsFirstFrame = true;

    public List<Frame> frames = new List<Frame>();

    [Header("Debug--------------")]
    public int positiveDirection = 1;
    /// <summary>
    /// -1 before the first step, which makes Update advance at once instead of waiting for ticks.
    /// </summary>
    public int currentFrame = -1;
    public int currentTick = -1;

    public int nextFrameIdx = -1;
    public int nextFrameNumber = -1;

    public bool paused = false;

    [System.Serializable]
    public class Frame
    {
        public int frameNumber;
        public Mesh mesh;

        public Frame(int frameNumber, Mesh mesh)
        {
            this.frameNumber = frameNumber;
            this.mesh = mesh;
        }
    }

    /// <summary>
    /// The keyframe whose frameNumber the counter has to hit next. Start sets it only when frames
    /// has entries.
    /// </summary>
    private Frame nextFrame;

    private List<Frame> processedFrames = new List<Frame>();

    public void Pause()
    {
        paused = true;
    }

    public void Play()
    {
        paused = false;
    }

    void Start()
    {
        if (targetMeshFilter == null)
        {
            targetMeshFilter = GetComponent<MeshFilter>();
        }

        currentTick = 0;
        currentFrame = -1;

        if (frames.Count > 0)
        {
            //pre process defaultMeshAsFirstFrame
            if (defaultMeshAsFirstFrame)
            {
                // The filter's mesh as it is at Start becomes keyframe 0, ahead of the listed
                // frames.
                ProcessFrame(0, targetMeshFilter.mesh);
            }

            //add all other frames
            foreach (var frame in frames)
            {
                ProcessFrame(frame.frameNumber, frame.mesh);
            }

            nextFrame = processedFrames[0];
            nextFrameIdx = 0;
            nextFrameNumber = nextFrame.frameNumber;
        }
    }

    protected void ProcessFrame(int frame, Mesh mesh)
    {
        processedFrames.Add(new Frame(frame, mesh));
    }
    
    void Update()
    {
        if (!paused && totalFrames > 0)
        {
            // currentFrame == -1 makes the first Update step immediately. After that a step comes
            // every ticksPerFrame+1 calls, as the tick counts from 0 up to ticksPerFrame.
            if (ticksPerFrame <= currentTick || currentFrame == -1)
            {
                currentTick = 0;

                if (totalFrames > 1)
                {
                    currentFrame += positiveDirection;
                    if (!boomerang)
                    {
                        if (currentFrame >= totalFrames)
                        {
                            currentFrame = 0;
                        }
                    }
                    else
                    {
                        // Bouncing: with totalFrames 4 and direction +1, frame 3 steps to 4, the
                        // direction turns to -1, and 4 + (-2) gives 2. At the low end, -1 becomes
                        // 1. The end frames 3 and 0 are therefore shown once per pass.
                        if (currentFrame >= totalFrames)
                        {
                            positiveDirection = -positiveDirection;
                            currentFrame += positiveDirection * 2;
                        }
                        else if (currentFrame < 0)
                        {
                            positiveDirection = -positiveDirection;
                            currentFrame += positiveDirection * 2;
                        }
                    }
                }

                // Only the single pending keyframe is checked. If the counter never lands on its
                // number, no mesh changes until it does.
                if (nextFrame.frameNumber == currentFrame)
                {
                    //set the frame in here.
                    targetMeshFilter.mesh = nextFrame.mesh;

                    if (totalFrames > 1 && processedFrames.Count > 1)
                    {
                        // The index moves with positiveDirection and either wraps to 0 or, in
                        // boomerang mode, bounces by 2. With 3 keyframes, index 3 becomes 1 and -1
                        // becomes 1.
                        nextFrameIdx += positiveDirection;
                        if (!boomerang)
                        {
                            if (nextFrameIdx >= processedFrames.Count)
                            {
                                nextFrameIdx = 0;
                            }
                        }
                        else
                        {
                            if (nextFrameIdx >= processedFrames.Count)
                            {
                                nextFrameIdx -= 2;
                            }
                            else if (nextFrameIdx < 0)
                            {
                                nextFrameIdx += 2;
                            }
                        }
                        nextFrame = processedFrames[nextFrameIdx];
                        nextFrameNumber = nextFrame.frameNumber;
                    }
                }
            }
            else
            {
                currentTick++;
            }
        }
    }
}
