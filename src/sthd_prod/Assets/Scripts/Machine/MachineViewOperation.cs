using UnityEngine;
using Engine;
using Engine.Util;


// base class for operations performed on a machine view
public abstract class MachineViewOperation : MachineOperation
{
    public MachineViewOperation(SimpleMachineView view)
    {
        View = view;
    }

    public SimpleMachineView View { get; private set; }
    public SlotConfig Config
    {
        get
        {
            if (View == null) return null;

            return View.Machine.Config;
        }
    }
}
