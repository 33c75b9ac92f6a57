/*
 * Pairs a callback with a time value and a Valid flag that starts true.
 */
using System;

public class TimerEntry
{
    public Action Callback;
    public float Time;
    public bool Valid;

    public TimerEntry()
    {
        Valid = true;
    }
}
