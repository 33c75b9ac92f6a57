/*
 * Pairs each map button with the action button at the same array index. Clicking a map button
 * shows that action button with a scale tween, or hides it if it was already showing. Only one
 * action button is ever visible after a click. At start, the first action button is visible.
 */
using UnityEngine;
using System;
using Holoville.HOTween;

public class MapManager : MonoBehaviour
{
    /// <summary>
    /// Indicates buttons that are to be shown when
    /// a map button is clicked.
    /// </summary>
    public MapButton[] ActionButtons;

    /// <summary>
    /// Indicates the list of buttons that will be 
    /// used to show different maps of buttons
    /// </summary>
    public MapButton[] MapButtons;

    /// <summary>
    /// A collection of slot machines.
    /// </summary>
    public SlotMachineView[] SlotMachines;

    void Start()
    {
        foreach (var current in this.ActionButtons)
        {
            // IndexOf gives each lambda its own index copy. This requires each button to appear
            // only once in the array.
            var index = Array.IndexOf(this.ActionButtons, current);
            current.Clicked += (s, e) =>
                               {
                                   if (this.SlotMachines.Length > index)
                                   {

                                   }
                               };
        }

        // At least one action button is needed here, or ShowButton(0) throws.
        HideAllButtons();
        ShowButton(0);

        foreach (var current in this.MapButtons)
        {
            // ActionButtons must have at least as many entries as MapButtons, or a click throws.
            var index = Array.IndexOf(this.MapButtons, current);
            current.Clicked += (s, e) =>
                               {
                                   // The visibility is read before HideAllButtons, which would
                                   // otherwise always make it false.
                                   var show = this.ActionButtons[index].gameObject.activeSelf;

                                   HideAllButtons();
                                   if (!show)
                                   {
                                       ShowButton(index);
                                   }
                                   else
                                   {
                                       this.ActionButtons[index].gameObject.SetActive(!show);
                                   }
                               };
        }

    }

    private void HideAllButtons()
    {
        foreach (var current in ActionButtons)
        {
            current.gameObject.SetActive(false);
        }
    }

    private void ShowButton(int index)
    {
        this.ActionButtons[index].gameObject.SetActive(true);
        this.ActionButtons[index].transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);

        // Grows the button from 0.3 to full scale over 0.5 seconds, easing with a slight
        // overshoot.
        HOTween.To(
            this.ActionButtons[index].transform,
            0.5f,
            new TweenParms().Prop("localScale", new Vector3(1, 1, 1)).Ease(EaseType.EaseOutBack)
            );
    }

    void Update()
    {

    }
}
