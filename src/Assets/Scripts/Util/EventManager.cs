using System;
using Object = UnityEngine.Object;
using UnityEngine;

// Reel touched event object.
public class ReelTouchedEventArgs : EventArgs
{
    public ReelTouchedEventArgs()
    {
    }

    public int ReelIndex { get; set; }
}

// Bet changed event object.
public class BetChangedEventArgs : EventArgs
{
    public BetChangedEventArgs()
    {
    }

    public float BetValue { get; set; }
}

// On spin complete event object.
public class SpinCompleteEventArgs : EventArgs
{
    public SpinCompleteEventArgs()
    {
    }

    public int ReelIndex { get; set; }
}

// Slot select event object.
public class SlotSelectEventArgs : EventArgs
{
    public SlotSelectEventArgs()
    {
    }

    public string Name { get; set; }
}
