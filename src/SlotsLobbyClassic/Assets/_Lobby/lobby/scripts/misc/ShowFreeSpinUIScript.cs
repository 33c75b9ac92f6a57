/*
 * After an optional delay, switches each SimpleMachineView on the scene's SimpleMachineRoot to the
 * "freespin" button state and passes it the user's current free spin count; it does nothing
 * without a root.
 */
using System.Collections;
using UnityEngine;

public class ShowFreeSpinUIScript : MonoBehaviour {
    public bool Visible;
    public float DelaySeconds;

	IEnumerator Start () {
        if(this.DelaySeconds > 0.0f) {
            yield return new WaitForSeconds(this.DelaySeconds);
        }

        SimpleMachineRoot root = FindObjectOfType(typeof(SimpleMachineRoot)) as SimpleMachineRoot;

        if(root == null) {        
            yield break;
        }

        foreach(SimpleMachineRoot.SecondaryMachine machineEntry in root.SecondaryMachines) {
            SimpleMachineFeature machine = machineEntry.View;

            if(machine is SimpleMachineView) {
                machine.Root.ButtonStateOverride = "freespin";

                // The count is truncated to a whole number before it is shown.
                int freespinsRemaining = (int)UserManager.Instance.User.GetResource("FreeSpin").Count;
                (machine as SimpleMachineView).UpdateFreespinCount(freespinsRemaining);
            }
        }
	}
}
