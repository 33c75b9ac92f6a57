/*
 * Sets up one lobby card for a machine from the user's last bundle config and reports play clicks
 * to listeners. Start finds the bundle whose Name equals MachineName. If the user's level reaches
 * the bundle level, the play button is wired to raise OnPlayClicked. Otherwise the card shows a
 * gray locked button with the required level. A description starting with "#" moves the header
 * instead of showing text. For progressive cards, FixedUpdate rewrites the three jackpot texts on
 * every physics step.
 */
using System;
using UnityEngine;
using Engine;

public class MapCard : DownloadableLobbyCard
{
    public string LoadType;
    public tk2dUIItem PlayButton;
    public tk2dSlicedSprite PlayButtonSprite;
    public GameObject LockedTextObject;
    public GameObject PlayTextObject;
    public tk2dSprite Background;
    public tk2dTextMesh DescriptionText;
    public tk2dSprite HeaderSprite;
    public tk2dTextMesh LockedLevel;
    public GameObject ProgressiveBackground;
    public tk2dTextMesh GrandJackpotText;
    public tk2dTextMesh MajorJackpotText;
    public tk2dTextMesh MiniJackpotText;
    public ActiveOnLevelScript ButtonLevelVFX;

    public bool IsProgressive;



    public event EventHandler<MachineClickedEvent> OnPlayClicked;

    public void Start()
    {
        this.DownloadProgressBar.gameObject.SetActive(false);

        // Find returns null when no bundle name matches, which leads to the else branch at the
        // end, where the play button is never subscribed.
        var bundleDetails = UserManager.Instance.User.LastBundleConfig.Bundles.Find(b => b.Name == this.MachineName);

        if (bundleDetails != null)
        {
            //Get machine details from last known machine config

            if (ButtonLevelVFX != null)
                ButtonLevelVFX.Level = bundleDetails.Level;

            // A bundle level of 10 unlocks the card for a user at level 10 or 12 and locks it for
            // a user at level 8.
            if (bundleDetails.Level <= UserManager.Instance.User.Level.LevelNum)
            {
                // The click handler is attached only here, so a locked card never raises
                // OnPlayClicked.
                this.PlayButton.OnClick += this.PlayButton_OnClick;
                LockedLevel.gameObject.SetActive(false);
                if (LockedTextObject != null && LockedTextObject.gameObject != null)
                    LockedTextObject.SetActive(false);

                PlayButtonSprite.SetSprite("ui_button_chrome_blue");

            }
            else
            {
                Debug.Log("LEVEL: " + bundleDetails.Level);
                if (PlayButtonSprite.GetComponent<tk2dSpriteAnimator>() != null)
                {
                    // The animator is removed so that the gray sprite set next stays in place.
                    Destroy(PlayButtonSprite.GetComponent<tk2dSpriteAnimator>());
                }
                PlayButtonSprite.SetSprite("ui_button_chrome_gray");
                LockedTextObject.SetActive(true);
                PlayTextObject.SetActive(false);
                LockedLevel.gameObject.SetActive(true);

                if (LockedTextObject != null && LockedTextObject.gameObject != null)
                {
                    LockedLevel.text = bundleDetails.Level.ToString();
                    // Commit pushes the changed text into the tk2d mesh so it is drawn.
                    LockedLevel.Commit();
                }
            }

            if (HeaderSprite != null && DescriptionText != null && PlayButton != null)
            {
                // A "#" prefix holds a header offset: "#-80" moves the header by -80 on y, while
                // "#" alone uses -60. A remainder that is not an integer makes int.Parse throw.
                if (DescriptionText.text.StartsWith("#"))
                {
                    var yDif = -60; //default high card (150x150 icon)
                    if (DescriptionText.text.Length > 1)
                        yDif = int.Parse(DescriptionText.text.Substring(1));
                    HeaderSprite.transform.Translate(new Vector3(0, yDif, 0));
                    DescriptionText.gameObject.SetActive(false);
                }
            }

        }
        else
        {
            this.PlayButtonSprite.SetSprite("lobby_100");
        }

        // The jackpot texts start empty, and only progressive cards refill them in FixedUpdate.
        if (GrandJackpotText != null && MajorJackpotText != null && MiniJackpotText != null)
        {
            GrandJackpotText.text = string.Empty;
            MajorJackpotText.text = string.Empty;
            MiniJackpotText.text = string.Empty;
        }

    }

    /// <summary>
    /// Handles the Click event of the PlayButton control.
    /// </summary>
    private void PlayButton_OnClick()
    {
        this.FireOpenMachineEvent();
    }

    /// <summary>
    /// Fires the open machine event.
    /// </summary>
    private void FireOpenMachineEvent()
    {
        if (this.OnPlayClicked != null)
        {
            this.OnPlayClicked(this, new MachineClickedEvent() { MachineName = this.MachineName, LoadType = this.LoadType, MachineLevel = this.MachineLevel });
        }
    }

    private void FixedUpdate()
    {
        if (IsProgressive)
        {
            User user = UserManager.Instance.User;

            // "{0:n0}" adds group separators and no decimals, so 1234567 shows as "1,234,567"
            // under an English culture.
            MiniJackpotText.text = string.Format("{0:n0}", user.GetJackpot(MachineName, "MiniJackpot", 0));
            MajorJackpotText.text = string.Format("{0:n0}", user.GetJackpot(MachineName, "MajorJackpot", 0));
            GrandJackpotText.text = string.Format("{0:n0}", user.GetJackpot(MachineName, "GrandJackpot", 0));
        }
    }
}

/// <summary>
/// Event arguments that are to be raised when a machine is clicked.
/// </summary>
public class MachineClickedEvent : EventArgs
{
    public string MachineName;
    public string LoadType;
    public int MachineLevel;
}
