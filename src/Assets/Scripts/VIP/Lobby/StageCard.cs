/*
 * Fills a lobby card for one stage, shows the state that stage is in, and reports taps to OnClick.
 * Init writes the titles and the ID, picks the machine artwork and optionally fades it in, then
 * calls TransitionToState and hooks the tk2dUIItem click. TransitionToState can be called again
 * later to switch the visible state object, the interactive components, the focus effect and the
 * pin tint.
 */
using UnityEngine;
using Holoville.HOTween;
using System;
using System.Collections.Generic;
using Holoville.HOTween.Core;

public class StageCard : DownloadableLobbyCard
{
    public Stage Stage;
    public Stage.StageState State;
    public Stage.StageType Type;

    public List<GameObject> StateObjects;
    public List<tk2dTextMesh> Titles;
    public tk2dTextMesh ID;

    public List<tk2dSprite> MachineSprites;

    public tk2dSprite PinSprite;
    public Color ActivePinTint;
    public Color InactivePinTint;

    public GameObject FocusVFX;
    private GameObject FocusVFXInstance;

    public bool SlowReveal = true;

    public event Action<Stage, DownloadableLobbyCard> OnClick;

    public void Init(Stage stage, Stage.StageState? overrideState = null)
    {
        Stage = stage;

        foreach (tk2dTextMesh title in Titles)
        {
            title.text = stage.Title;
        }
        if (ID != null && ID.gameObject != null)
        {
            ID.text = stage.ID.ToString();
        }

        if (MachineSprites != null)
        {
            foreach (tk2dSprite machineSprite in MachineSprites)
            {
                if (machineSprite != null && machineSprite.gameObject != null)
                {
                    // The artwork comes from the first eligible mission's machine. A non-zero
                    // experiment variant n tries "<machine>_Framed_n" and falls back to
                    // "<machine>_Framed" when the collection has no sprite by that name, in which
                    // case the lookup returns -1.
                    string baseMachine = Stage.GetEligibleMissions()[0].Machine;
                    int experimentVariant = UserManager.Instance.GetExperiment("Machine" + baseMachine);
                    string defaultMachineFrame = baseMachine + "_Framed";
                    // test _2 tile, fallback to default
                    string experimentMachineFrame = defaultMachineFrame + (experimentVariant == 0 ? string.Empty : "_" + experimentVariant );
                    machineSprite.SetSprite(machineSprite.Collection.GetSpriteIdByName(experimentMachineFrame, -1) != -1 ? experimentMachineFrame : defaultMachineFrame);


                    // Fades from transparent to opaque over 0.25 s after a 1 s delay.
                    if (SlowReveal)
                    {

                        Color targetTint = new Color(1, 1, 1, 1);
                        Color fromTint = new Color(1, 1, 1, 0);
                        machineSprite.color = fromTint;

                        HOTween.To(machineSprite, .25f, new TweenParms().Prop("color", targetTint).Delay(1f));
                    }
                    else
                    {
                        Color targetTint = new Color(1, 1, 1, 1);
                        machineSprite.color = targetTint;
                    }
                }
            }
        }

        // An explicit overrideState takes precedence over the state StageManager reports.
        TransitionToState(overrideState.HasValue ? overrideState.Value : StageManager.Instance.GetCurrentState(Stage));

        tk2dUIItem uiItem = GetComponent<tk2dUIItem>();
        if (uiItem != null)
        {
            uiItem.OnClick += OnClickInternal;
        }
    }

    public void TransitionToState(Stage.StageState newState)
    {
        //A bit cheesy. The order of these equals the order of stage states.
        for (int i = 0; i < StateObjects.Count; i++)
        {
            // Only objects whose active flag must change are toggled; entries beyond the state's
            // index are switched off, and if the list is too short no object shows.
            if (i == (int)newState && !StateObjects[i].activeSelf)
            {
                StateObjects[i].SetActive(true);
            }
            else if (i != (int)newState && StateObjects[i].activeSelf)
            {
                StateObjects[i].SetActive(false);
            }
        }

        tk2dUITweenItem tweenItem = GetComponent<tk2dUITweenItem>();
        if (tweenItem != null)
        {
            // The hover tween, the click sound and the collider are enabled only in Active, so
            // other states cannot be tapped.
            tweenItem.enabled = newState == Stage.StageState.Active;
        }

        tk2dUISoundItem soundItem = GetComponent<tk2dUISoundItem>();
        if (soundItem != null)
        {
            soundItem.enabled = newState == Stage.StageState.Active;
        }

        if (newState == Stage.StageState.Active)
        {
            Collider collider = GetComponent<Collider>();
            collider.enabled = true;

            // Entering Active spawns a focus effect as a child of the card and marks it as the
            // focus object; leaving Active destroys the stored instance.
            FocusVFXInstance = (GameObject)GameObject.Instantiate(FocusVFX, transform.position, Quaternion.identity);
            FocusVFXInstance.transform.SetParent(transform);

            if (FocusVFXInstance.GetComponent<VFX_ComputerUICircle>() != null)
            {
                FocusVFXInstance.GetComponent<VFX_ComputerUICircle>().IsFocusObject = true;
            }
        }
        else if(FocusVFXInstance != null)
        {
            Collider collider = GetComponent<Collider>();
            collider.enabled = false;

            Destroy(FocusVFXInstance);
        }
        else
        {
            Collider collider = GetComponent<Collider>();
            collider.enabled = false;
        }

        if (PinSprite != null && PinSprite.gameObject != null)
        {
            PinSprite.color = newState == Stage.StageState.Active ? ActivePinTint : InactivePinTint;
        }
    }

    /// <summary>
    /// Forwards the tap with this card's stage and the card itself.
    /// </summary>
    protected void OnClickInternal()
    {
        if (OnClick != null)
        {
            OnClick(Stage, this);
        }
    }
}
