using System.Collections;
using UnityEngine;

// Controls the UI elements attached to a machine
public class ShowMachineUIScript : MonoBehaviour {
    public bool Visible;
    public float DelaySeconds;

    // Set the standard buttons to visible status after optional delay
    IEnumerator Start () {
        if(this.DelaySeconds > 0.0f) {
            yield return new WaitForSeconds(this.DelaySeconds);
        }

        UILogic UI = FindObjectOfType(typeof(UILogic)) as UILogic;

        if(UI == null) {        
            yield break;
        }

        if(UI.CurrentSlotMachineUI == null) {
            yield break;
        }

        UI.CurrentSlotMachineUI.gameObject.SetActive(this.Visible);

        // Get tournament window parent
        if(UI.TournamentWindow != null) {
            Transform parent = UI.TournamentWindow.transform.parent;

            if(parent != null) {
                parent.gameObject.SetActive(this.Visible);
            }
        }
    }
}
