/*
 * Drives the in-game menu. Its buttons close the menu and then raise OnClick with a ClickAction,
 * while its toggles flip user settings and refresh which button variants are visible. Init stores
 * where the menu was opened from, refreshes the toggles, and lays out the rows: rows that do not
 * apply are hidden and the rest are stacked from a fixed starting Y. The sound and tournament
 * toggles also raise their own events so other code can react to the changed setting.
 * MenuEventArgs carries the chosen ClickAction to OnClick subscribers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MenuDialog : DialogView
{
    public tk2dUIItem MapButton;

    public tk2dUIItem PurchaseButton;
    public GameObject SaleSticker;
    public tk2dTextMesh SalePercentageDiscount;
    public tk2dUIItem HelpButton;
    public tk2dUIItem CloseButton;
    public tk2dUIItem SupportButton;
    public tk2dUIItem MuteSound;
    public tk2dUIItem MuteMusic;
    public tk2dUIItem MuteAll;
    public tk2dUIItem MuteSoundGray;
    public tk2dUIItem MuteMusicGray;
    public tk2dUIItem MuteAllGray;
    public tk2dUIItem QuickTournamentOn;
    public tk2dUIItem QuickTournamentOff;
    public tk2dUIItem QuickTournamentRow;
    public tk2dUIItem QuickSpinOnButton;
    public tk2dUIItem QuickSpinOffButton;
    public tk2dUIItem QuickSpinRow;
    public tk2dUIItem AutoDownloadOnButton;
    public tk2dUIItem AutoDownloadOffButton;
    public tk2dUIItem AutoDownloadRow;

    /// <summary>
    /// Rows in display order; UpdateMenuRows stacks the visible ones in this order.
    /// </summary>
    public System.Collections.Generic.List<tk2dUIItem> MenuRows;

    public const string MENU_SRC_LOBBY = "lobby";
    public const string MENU_SRC_SLOTMACHINE = "slotmachine";

    /// <summary>
    /// Set by Init to one of the MENU_SRC constants; the lobby value hides the map, help and quick
    /// spin rows and moves the layout down 100 units.
    /// </summary>
    private string Source;

    /// <summary>
    /// Layout values for UpdateMenuRows: the Y of the first row, the Y of the close button, and the
    /// spacing between rows.
    /// </summary>
    private float MenuButtonStartingY = 147;
    private float MenuCloseButtonStartingY = 114;
    private float MenuButtonHeight = 55;

    public event EventHandler<MenuEventArgs> OnClick;
    public event Action OnSoundSettingsChanged;
    public event Action OnTournamentSettingsChanged;

    void Start()
    {
        this.MapButton.OnClick += MapButton_OnClick;
        this.PurchaseButton.OnClick += PurchaseButton_OnClick;
        this.HelpButton.OnClick += HelpButton_OnClick;
        this.CloseButton.OnClick += CloseButton_OnClick;
        this.SupportButton.OnClick += SupportButton_OnClick;
        this.MuteSound.OnClick += MuteSound_OnClick;
        this.MuteMusic.OnClick += MuteMusic_OnClick;
        this.MuteAll.OnClick += MuteAll_OnClick;
        this.MuteSoundGray.OnClick += MuteSound_OnClick;
        this.MuteMusicGray.OnClick += MuteMusic_OnClick;
        this.MuteAllGray.OnClick += MuteAll_OnClick;
        this.QuickSpinOnButton.OnClick += QuickSpin_OnClick;
        this.QuickSpinOffButton.OnClick += QuickSpin_OnClick;
        this.QuickTournamentOn.OnClick += QuickTournamentButton_OnClick;
        this.QuickTournamentOff.OnClick += QuickTournamentButton_OnClick;
        this.AutoDownloadOnButton.OnClick += AutoDownload_OnClick;
        this.AutoDownloadOffButton.OnClick += AutoDownload_OnClick;
        
        // Sets the toggles before Init is called; Init refreshes them again.
        UpdateButtonStates();
    }

    public void Init(string source)
    {
        this.Source = source;

        UpdateButtonStates();
        UpdateMenuRows();
    }

    public void UpdateButtonStates()
    {
        // Music and sound toggles are hidden; only the mute-all toggle is shown.
        this.MuteMusic.gameObject.SetActive(false);
        this.MuteMusicGray.gameObject.SetActive(false);

        this.MuteSound.gameObject.SetActive(false);
        this.MuteSoundGray.gameObject.SetActive(false);

        // Each toggle has a normal object and a gray object, and one of the two is active; the
        // gray one is shown while mute-all is on.
        if (UserManager.Instance.User.MuteAll)
        {
            this.MuteAll.gameObject.SetActive(false);
            this.MuteAllGray.gameObject.SetActive(true);
        }
        else
        {
            this.MuteAll.gameObject.SetActive(true);
            this.MuteAllGray.gameObject.SetActive(false);
        }

        // QuickTournaments (on/off).
        if (this.QuickTournamentOff != null && this.QuickTournamentOn != null)
        {
            // Both tournament buttons are hidden whenever they exist, whatever the setting.
            this.QuickTournamentOn.gameObject.SetActive(false);
            this.QuickTournamentOff.gameObject.SetActive(false);
        }

        // SpinMode.
        if (UserManager.Instance.User.QuickAutoSpin)
        {
            this.QuickSpinOnButton.gameObject.SetActive(true);
            this.QuickSpinOffButton.gameObject.SetActive(false);
        }
        else
        {
            this.QuickSpinOnButton.gameObject.SetActive(false);
            this.QuickSpinOffButton.gameObject.SetActive(true);
        }

        if (this.AutoDownloadOffButton != null)
        {
            this.AutoDownloadOffButton.gameObject.SetActive(false);
        }

        // sale sticker
        SaleSticker.gameObject.SetActive(!(SaleManager.Instance.ActiveSale == null));
        // The discount is stored as a fraction and shown as a percent, so 0.25 becomes 25%; with
        // no active sale the sticker is hidden and the text reads 0%.
        SalePercentageDiscount.text = String.Format("{0:G7}%", SaleManager.Instance.ActiveSale != null ? SaleManager.Instance.ActiveSale.PercentageDiscount * 100f : 0f);
    }

    public void UpdateMenuRows()
    {
        // Only shown rows increase the counter, so hidden rows leave no gap.
        float counter = 0;   //Figure out # of rows to hide, offset by that # to get new menu button Y position

        float OffsetY = 0;
        if (Source == MENU_SRC_LOBBY)
        {
            OffsetY = 100;
        }

        //Move close button to new Y;
        CloseButton.transform.localPosition = new Vector3(CloseButton.transform.localPosition.x, this.MenuCloseButtonStartingY - OffsetY, CloseButton.transform.localPosition.z);

        foreach (tk2dUIItem menuButton in this.MenuRows)
        {
            // Lobby-only rows are hidden here and skip the counter.
            if ((menuButton == this.MapButton || menuButton == HelpButton || menuButton == QuickSpinRow) && Source == MENU_SRC_LOBBY)
            {
                menuButton.gameObject.SetActive(false);
                continue;
            }

            // An experiment value other than 1 hides the quick spin or tournament row, and the
            // auto download row is hidden whenever it appears in the list.
            if (UserManager.Instance.GetExperiment("QuickAutospin") != 1 && menuButton == QuickSpinRow)
            {
                menuButton.gameObject.SetActive(false);
            }
            else if (UserManager.Instance.GetExperiment("TournamentsV2") != 1 && menuButton == QuickTournamentRow)
            {
                menuButton.gameObject.SetActive(false);
            }
            else if (menuButton == AutoDownloadRow && menuButton != null)
            {
                menuButton.gameObject.SetActive(false);
            }
            else
            {
                menuButton.gameObject.SetActive(true);
                Vector3 newPosition = menuButton.transform.localPosition;
                // Row Y is the start minus the counter times the row height minus the offset; for
                // example, the third visible row in the lobby sits at 147 - 2 * 55 - 100 = -63.
                newPosition.y = this.MenuButtonStartingY - counter * this.MenuButtonHeight - OffsetY;
                menuButton.transform.localPosition = newPosition;
                counter++;
            }
        }
    }

    private void MuteMusic_OnClick()
    {
        UserManager.Instance.User.MuteMusic = !UserManager.Instance.User.MuteMusic;
        AudioSource[] sources = GameObject.FindObjectsOfType<AudioSource>();

        if (OnSoundSettingsChanged != null)
        {
            OnSoundSettingsChanged();
        }

        this.UpdateButtonStates();
        
    }

    private void MuteSound_OnClick()
    {
        UserManager.Instance.User.MuteSound = !UserManager.Instance.User.MuteSound;
        this.UpdateButtonStates();

        if (OnSoundSettingsChanged != null)
        {
            OnSoundSettingsChanged();
        }
    }

    private void MuteAll_OnClick()
    {
        // The flag is saved on the user and the buttons are refreshed before subscribers are told.
        UserManager.Instance.User.MuteAll = !UserManager.Instance.User.MuteAll;
        this.UpdateButtonStates();

        if (OnSoundSettingsChanged != null)
        {
            OnSoundSettingsChanged();
        }
    }

    private void SupportButton_OnClick()
    {
        this.RaiseClick(ClickAction.Support);
    }

    private void MapButton_OnClick()
    {
        RaiseClick(ClickAction.Map);
    }

    private void PurchaseButton_OnClick()
    {
        RaiseClick(ClickAction.Purchase);
    }
    
    private void HelpButton_OnClick()
    {
        RaiseClick(ClickAction.Help);
    }
    

    private void QuickTournamentButton_OnClick()
    {
        // The tournament flag is flipped and subscribers are told before the buttons refresh.
        UserManager.Instance.User.TournamentsDisabled = !UserManager.Instance.User.TournamentsDisabled;

        if (OnTournamentSettingsChanged != null)
        {
            OnTournamentSettingsChanged();
        }
        UpdateButtonStates();
    }
    
    private void QuickSpin_OnClick()
    {
        UserManager.Instance.User.QuickAutoSpin = !UserManager.Instance.User.QuickAutoSpin;
        UpdateButtonStates();
    }

    private void AutoDownload_OnClick()
    {
        // Flips the flag; the auto download buttons stay hidden after the refresh.
        UserManager.Instance.User.AutoDownloadDisabled = !UserManager.Instance.User.AutoDownloadDisabled;
        UpdateButtonStates();
    }

    private void CloseButton_OnClick()
    {
        RaiseClick(ClickAction.Close);
    }

    private void RaiseClick(ClickAction action)
    {
        // The menu closes before OnClick subscribers run, for every button, Close included.
        OnClose();

        if (this.OnClick != null)
        {
            this.OnClick(this, new MenuEventArgs { ClickAction = action });
        }
    }

    public void OnClose()
    {
        this.Close();
    }
}

/// <summary>
/// Event data for OnClick, carrying which menu button was pressed.
/// </summary>
public class MenuEventArgs: EventArgs
{
    public ClickAction ClickAction { get; set; }
}
