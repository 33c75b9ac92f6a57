using UnityEngine;
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

// The base dialog class for transitions.
public class TransitionDialog
{
    public TransitionDialog()
    {
    }

    public event Action OnComplete;

    public void RaiseComplete()
    {
        if (OnComplete != null)
        {
            OnComplete();
        }
    }
}

// The dialog to be displayed for transition through tapping.
public class TouchToBeginTransitionDialog : TransitionDialog
{
    public TouchToBeginTransitionDialog()
    {
    }
}

// The dialog to be displayed for picking a reward during a transition.
public class PickRewardTransitionDialog : TransitionDialog
{
    public PickRewardTransitionDialog()
    {
    }
	
	public string PickedValue { get; set; }
	public List<string> UnpickedValue { get; set; }
}

// The dialgo to be displayed for claiming a voucher during a transition.
public class TradeDialog : TouchToBeginTransitionDialog
{
    public TradeDialog()
    {
    }

    public string TradeSource { get; set; }
}
