/*
 * Runs a four-pane tutorial with left and right arrows. Init resets to pane 1, records whether the
 * tutorial comes from a grant, wires the buttons, refreshes the view and logs. Each arrow click
 * changes CurrentPane and refreshes both the active pane and the button visibility. Closing by any
 * button goes through the Close override, which logs before closing.
 */
using UnityEngine;
using System.Collections.Generic;

public class RocketCardFTUEDialog : DialogView
{
    public tk2dUIItem CloseButton;
    public tk2dUIItem AlbumButton;
    public tk2dUIItem LeftButton;
    public tk2dUIItem RightButton;
    public tk2dUIItem Pane1;
    public tk2dUIItem Pane2;
    public tk2dUIItem Pane3;
    public tk2dUIItem Pane4;

    protected int CurrentPane;
    protected bool IsGranting;

    public void Init(bool isGranting = false)
    {
        CurrentPane = 1;

        IsGranting = isGranting;
        SetListeners();
        PopulateView();

        StatsManager.Instance.LogEvent("RocketCardFTUEDialogView", new Dictionary<string, object> { { "IsFirstTime", IsGranting } });
    }

    private void SetListeners()
    {
        LeftButton.OnClick += LeftButton_OnClick;
        RightButton.OnClick += RightButton_OnClick;
        CloseButton.OnClick += CloseButton_OnClick;
        AlbumButton.OnClick += AlbumButton_OnClick;
    }

    private void PopulateView()
    {
        PopulatePanes();
        PopulateButtons();
    }

    private void PopulatePanes()
    {
        for (int i = 1; i <= 4; i++)
        {
            // The panes are found by reflection on the public fields Pane1 to Pane4, and only the
            // pane equal to CurrentPane stays active.
            tk2dUIItem pane = GetType().GetField("Pane" + i).GetValue(this) as tk2dUIItem;
            if (pane != null)
            {
                pane.gameObject.SetActive(CurrentPane == i);

            }
        }
    }

    private void PopulateButtons()
    {
        LeftButton.gameObject.SetActive(CurrentPane > 1);
        RightButton.gameObject.SetActive(CurrentPane < 4 );
        // CurrentPane > 3 means the album button appears only on the last pane, and never when
        // IsGranting is set.
        AlbumButton.gameObject.SetActive(!IsGranting && CurrentPane > 3);
    }

    private void LeftButton_OnClick()
    {
        if (CurrentPane > 1)
        {
            CurrentPane--;
            PopulateView();
        }
    }

    private void RightButton_OnClick()
    {
        if (CurrentPane < 4)
        {
            CurrentPane++;
            PopulateView();
        }
    }

    private void CloseButton_OnClick()
    {
        Close();
    }

    private void AlbumButton_OnClick()
    {
        Close();
        // Both null arguments are passed to ShowAlbum as they are, after this dialog closes.
        RocketCardManager.Instance.ShowAlbum(null, null);
    }

    public override void Close()
    {
        // The close event records the same IsFirstTime flag as the view event in Init.
        StatsManager.Instance.LogEvent("RocketCardFTUEDialogClose", new Dictionary<string, object> { { "IsFirstTime", IsGranting } });

        base.Close();
    }
}
