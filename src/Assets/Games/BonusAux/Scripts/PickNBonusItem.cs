/*
 * Switches three child objects so a pick item shows as enabled, disabled, or selected; the
 * selected look keeps the enabled object active under the selected overlay.
 */
using UnityEngine;

public class PickNBonusItem : MonoBehaviour
{
    public string ResourceName;
    public GameObject Enabled;
    public GameObject Disabled;
    public GameObject Selected;
    
    public void Activate()
    {
        Enabled.SetActive(true);
        Disabled.SetActive(false);
        Selected.SetActive(false);
    }

    public void Deactivate()
    {
        Enabled.SetActive(false);
        Disabled.SetActive(true);
        Selected.SetActive(false);
    }

    public void Select()
    {
        Enabled.SetActive(true);
        Disabled.SetActive(false);
        Selected.SetActive(true);
    }
}
