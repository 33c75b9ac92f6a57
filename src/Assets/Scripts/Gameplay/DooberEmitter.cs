/*
 * Spawns doober prefabs in three ways: as an instant burst, spread over time through a queue of
 * timestamps, or continuously at a fixed rate. Emit schedules the spawns, and Update releases
 * queued ones whose time has passed and drives the constant stream. EmitDoober instantiates each
 * one and hands it to Doober.UseGravity or Doober.UseTarget.
 */
using System.Collections.Generic;
using UnityEngine;

public class DooberEmitter : MonoBehaviour
{
    public float ScalingMulitplier = 1.0f;
    public GameObject Doober;
    public Vector3 EmitterSize;
    public bool Falling;
    public GameObject Target;
    public Vector3 Velocity;
    public bool Constant;
    public float ConstantRate;
    public bool Fade;
    public float CircularOffsetRadius;


    private float LastConstantEmit;
    private int DooberCount;
    /// <summary>
    /// Holds spawn times in ascending order. It is created in Start, so a timed Emit call made
    /// before Start schedules nothing.
    /// </summary>
    private Queue<float> EmitQueue;
    private Rect RandRange;

    void Start()
    {
        EmitQueue = new Queue<float>();
    }

    void Update()
    {
        if (EmitQueue != null)
        {
            if (EmitQueue.Count > 0)
            {
                // The strict comparison makes an entry stamped with the current time fire on a
                // later frame, and every due entry fires in the same frame. Queued spawns use
                // RandRange as set by the latest Emit, not the range current when they were
                // queued.
                while (EmitQueue.Count > 0 && EmitQueue.Peek() < Time.time)
                {
                    EmitQueue.Dequeue();
                    EmitDoober(RandRange);
                }
            }
        }

        // Constant spawns use an empty jitter range and repeat once more than ConstantRate seconds
        // have passed.
        if (Constant && Time.time > LastConstantEmit + ConstantRate)
        {
            EmitDoober(new Rect(0, 0, 0, 0));
            LastConstantEmit = Time.time;
        }
    }

    public void Emit(int count, float timespan, Rect randRange)
    {
        DooberCount = count;
        RandRange = randRange;
        if (timespan == 0)
        {
            for (int i = 0; i < count; i++)
            {
                EmitDoober(randRange);
            }
        }
        else
        {
            if (EmitQueue != null)
            {
                float currTime = Time.time;
                // Spawns are evenly spaced from now: a count of 4 over 2 s gives times t, t+0.5,
                // t+1 and t+1.5.
                float tempTime = timespan / count;
                for (int i = 0; i < count; i++)
                {
                    EmitQueue.Enqueue(currTime);
                    currTime += tempTime;
                }
            }
        }
    }

    public void EmitTest()
    {
    }

    public void EmitDoober(Rect randRange)
    {
        // A targeted doober needs Target; falling ones do not.
        if (Target == null && !Falling)
        {
            Debug.LogWarning("Target not set on DooberEmitter. Not Spawning Doober");
            return;
        }

        // Offsets randomly within EmitterSize on each axis, with z shifted by -10.
        GameObject go = Instantiate(Doober,
            transform.position + new Vector3(UnityEngine.Random.value * EmitterSize.x,
            UnityEngine.Random.value * EmitterSize.y,
            UnityEngine.Random.value * EmitterSize.z - 10),
            Doober.transform.rotation) as GameObject;
        float val = UnityEngine.Random.value * (2 * Mathf.PI);
        // Adds a point on a circle of CircularOffsetRadius at a random angle, using sine for x and
        // cosine for y. A radius of 0 leaves the position unchanged.
        go.transform.localPosition = new Vector3(go.transform.localPosition.x + CircularOffsetRadius * Mathf.Sin(val), go.transform.localPosition.y + CircularOffsetRadius * Mathf.Cos(val), go.transform.localPosition.z);
        // The prefab must carry a Doober component.
        Doober doobie = go.GetComponent<Doober>();
        if (Falling)
        {
            doobie.UseGravity();
        }
        else
        {
            doobie.UseTarget(Target, randRange, ScalingMulitplier, Fade);
        }
    }
}
