using UnityEngine;
using System;
using System.Collections;
using Engine;
using Engine.Util;

// An atomic operation such as playing an animation as part of an execution graph
public class MachineOperation
{
    public MachineOperation()
    {
        AutoComplete = true;
    }

    // THIS MUST BE SET IN PROCESS
    public int Priority { get; set; }

    // can this operation be skipped?
    public bool Skippable { get; set; }

    // can this operation block skipping other operations?
    public bool SkipBlock { get; set; }

    // can this operation be placed in the background
    public bool RunInBackground { get; set; }

    public bool IsDone { get; private set; }

    public Action<MachineOperation> OnCompleteCallback { get; set; }
    protected bool AutoComplete { get; set; }
    protected bool WasSkipped { get; set; }

    public IEnumerator Execute()
    {
        if (IsDone) yield break;

        var enumerator = Process();

        while (!IsDone && enumerator.MoveNext())
        {
            yield return enumerator.Current;
        }

        if (!IsDone && AutoComplete)
        {
            Complete();
        }
    }

    // call to skip, this will call OnSkipped and Complete
    public virtual bool Skip()
    {
        if (IsDone) return false;

        if (!Skippable && !RunInBackground) return false;

        OnSkipped();
        Complete();

        return true;
    }


    /// <summary>
    /// Subclasses should override this, not Execute, so that Skip and AutoComplete 
    /// functionality is handled correctly
    /// </summary>
    protected virtual IEnumerator Process()
    {
        Complete();
        yield break;
    }

	protected void Complete()
	{
        if (IsDone)
        {
            return;
        }

        IsDone = true;

        OnSkippedOrCompleted();

        if( OnCompleteCallback != null )
        {
            OnCompleteCallback(this);
        }
    }

    protected virtual void OnSkipped()
    {
        WasSkipped = true;
    }

    protected virtual void OnSkippedOrCompleted()
    {
    }
}
