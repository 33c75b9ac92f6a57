/*
 * Asks the slot machine UI to drain the jackpot over the given time and passes Complete as the
 * callback. With AutoComplete off, the operation waits for that callback. If the UI is missing, it
 * completes at once.
 */
using System.Collections;
using Engine.Util;


public class DrainJackpotOperation : MachineViewOperation
    {
        private readonly float m_jackpotDrainTime;

        public DrainJackpotOperation(SimpleMachineView view, float jackpotDrainTime) : base(view)
        {
            m_jackpotDrainTime = jackpotDrainTime;
            Skippable = true;
            // A skip ends the operation early, and the later UI callback then does nothing because
            // IsDone is already set.
            SkipBlock = true;
            AutoComplete = false;
        }

        protected override IEnumerator Process()
        {
            if (View != null && View.Root != null && View.Root.UI != null && View.Root.UI.CurrentSlotMachineUI != null)
            {
                View.Root.UI.CurrentSlotMachineUI.DrainJackpot(m_jackpotDrainTime, Complete);
            }
            else
            {
                Complete();
            }
            yield break;
        }
    }
