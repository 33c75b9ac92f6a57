/*
 * Controls access to the high-roller room from the lobby. Start shows the button only when the
 * HighRoller experiment is on and a high-roller config exists. Credit changes grant an unlock
 * resource once the balance reaches a config's CreditAmount. A click either explains the credit
 * requirement or starts a fly-up transition, after which a delayed call moves the lobby into the
 * first config's slot.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Holoville.HOTween;

public class HighRollerLobbyLogic : MonoBehaviour
{
    public tk2dUIItem HighRollerButton;
    public Transform TransitionParent;
    public GameObject MapContent;

    private UILogic UI { get; set; }
    private LobbyBaseBehaviour Lobby { get; set; }
    /// <summary>
    /// Set from the start of the transition until EndHighRollerTransition runs, so repeated clicks
    /// start only one transition.
    /// </summary>
    private bool TransitioningToHighRoller;

	// Use this for initialization
	void Start ()
    {
        UI = FindObjectOfType(typeof (UILogic)) as UILogic;
        Lobby = GetComponent<LobbyBaseBehaviour>();

        if (UserManager.Instance.GetExperiment("HighRoller") > 0)
        {
            HighRollerConfig config = UserManager.Instance.User.LastBundleConfig.HighRollerConfigs.FirstOrDefault();
            bool enabled = config != null;
            HighRollerButton.gameObject.SetActive(enabled);
            // Blue marks the button as already unlocked, based on the stored unlock resource of
            // the first config.
            if (config != null && UserManager.Instance.User.Resources.ContainsKey(config.GetUnlockKey()))
            {
                HighRollerButton.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("ui_button_chrome_blue");
            }
        }
        else
        {
            HighRollerButton.gameObject.SetActive(false);
        }

        HighRollerButton.OnClick += HighRollerButton_OnClick;
        UserManager.Instance.User.OnCreditsChanged += User_OnCreditsChanged;
	}

    void OnDestroy()
    {
        HighRollerButton.OnClick -= HighRollerButton_OnClick;
        UserManager.Instance.User.OnCreditsChanged -= User_OnCreditsChanged;
    }

    void User_OnCreditsChanged(double oldValue, double newValue)
    {
        User user = UserManager.Instance.User;
        foreach (HighRollerConfig config in user.LastBundleConfig.HighRollerConfigs)
        {
            string key = config.GetUnlockKey();
            // The unlock is granted once per config key; the ContainsKey check keeps later credit
            // changes from adding it again, even if credits drop and rise.
            if (!user.Resources.ContainsKey(key) && user.Credits >= config.CreditAmount)
            {
                user.Resources.Add(key, new Resource { Name = key, Count = 1 });
                HighRollerButton.GetComponentInChildren<tk2dSlicedSprite>().SetSprite("ui_button_chrome_blue");
            }
        }
    }

    void HighRollerButton_OnClick()
    {
        HighRollerConfig config = UserManager.Instance.User.LastBundleConfig.HighRollerConfigs.FirstOrDefault();
        if (config == null)
        {
            // Clicking with no config throws instead of showing a dialog.
            throw new System.NotImplementedException("Missing High Roller config in Bundles.bytes in HighRoller Tab");
        }

        // Entry depends only on the stored unlock resource, not on the current balance.
        if (UserManager.Instance.User.Resources.ContainsKey(config.GetUnlockKey()))
        {
            BeginHighRollerTransition();
        }
        else
        {
            string message = string.Format(GameStrings.HighRollerRequirementText,
                                           Util.CreditFormat(config.CreditAmount,
                                                             abbreviate: false,
                                                             addPrefix: false,
                                                             decimals: Util.DecimalFormat.NoDecimals));
            UI.ShowGenericTextDialog(message, null, null, true, true, false);
        }
    }

    private void BeginHighRollerTransition()
    {
        if (TransitioningToHighRoller) { return; }
        TransitioningToHighRoller = true;

        StatsManager.Instance.LogEvent("HighRollerEnterClick",
            new Dictionary<string, object>
        {
            {"whichLobby", UserManager.Instance.User.CurrentLobby},
        }, false, 0L, false, 0d);

        //Load the transition prefab
        GameObject transitionPrefab = Resources.Load("HighRollerTransition") as GameObject;
        
        //Instantiate the transition as a child of the parent
        GameObject go = GameObject.Instantiate(transitionPrefab) as GameObject;
        go.transform.parent = TransitionParent;

        CameraTransitionType transition = go.GetComponent<CameraTransitionType>();
        if (transition != null && transition.TransitionType == "FlyUp")
        {
            if (MapContent != null)
            {
                Vector3 newPosition = MapContent.transform.localPosition;
                newPosition.y -= 1500;

                // Moves the map down 1500 units over 4 seconds, which runs one second past the
                // 3-second delayed call to EndHighRollerTransition.
                HOTween.To(MapContent.transform, 4, new TweenParms().Prop("localPosition", newPosition));
            }
        }

        //Invoke the EndTransition method - a support method that should always be included to pair with this transition method
        Invoke("EndHighRollerTransition", 3);
    }

    /// <summary>
    /// Invoke calls this by its string name after 3 seconds, so renaming the method would stop the
    /// call from being found; it clears the guard and loads the first config's slot under "Local".
    /// </summary>
    private void EndHighRollerTransition()
    {
        TransitioningToHighRoller = false;
        HighRollerConfig config = UserManager.Instance.User.LastBundleConfig.HighRollerConfigs.FirstOrDefault();
        Lobby.TransitionToSlot(config.Id, "Local", null);
    }
}
