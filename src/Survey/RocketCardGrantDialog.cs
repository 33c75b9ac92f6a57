/*
 * Reveals granted cards in two stages. Init stores the cards, the drop type and the multi-drop
 * flag, and wires the buttons; it must run before Open. Open shows Pane1 with a slide-in from
 * depth 600. OpenButton switches to Pane2, where the card slots are filled. With multi-drop only
 * OpenMore shows on the second pane; otherwise the Album and Close buttons show.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class RocketCardGrantDialog : DialogView
{
    public tk2dUIItem Pane1;
    public tk2dUIItem Pane2;
    public RocketCard RocketCard1;
    public RocketCard RocketCard2;
    public RocketCard RocketCard3;
    public RocketCard RocketCard4;
    public RocketCard RocketCard5;
    public tk2dUIItem OpenButton;
    public tk2dUIItem OpenMoreButton;
    public tk2dUIItem AlbumButton;
    public tk2dUIItem CloseButton;

    protected List<RocketCardModel> Cards;
    protected RocketCardDropType DropType;
    protected bool MultiDrop;

    public void Init(List<RocketCardModel> cards, RocketCardDropType dropType, bool multipleDrop)
    {
        Cards = cards;
        DropType = dropType;
        MultiDrop = multipleDrop;

        SetListeners();

        blockingDialog = true;
    }
    
    public override void Open()
    {
        base.Open();
        
        PopulateView();

        HOTween.From(transform, 0.3f, new TweenParms()
                    .Prop("localPosition", new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y, 600))
                    .Delay(0.5f));
    }
    
    private void SetListeners()
    {
        OpenButton.OnClick += OpenButton_OnClick;
        OpenMoreButton.OnClick += OpenMoreButton_OnClick;
        AlbumButton.OnClick += AlbumButton_OnClick;
        CloseButton.OnClick += CloseButton_OnClick;
    }

    private void PopulateView()
    {
        PopulatePanes();
    }

    /// <summary>
    /// The default true shows only Pane1. Passing false shows Pane2 and fills its cards and
    /// buttons.
    /// </summary>
    private void PopulatePanes(bool paneActive = true)
    {
        Pane1.gameObject.SetActive(paneActive);
        Pane2.gameObject.SetActive(!paneActive);

        if (!paneActive)
        {
            PopulateCards();
            OpenMoreButton.gameObject.SetActive(MultiDrop);
            AlbumButton.gameObject.SetActive(!MultiDrop);
            CloseButton.gameObject.SetActive(!MultiDrop);
        }
    }

    private void PopulateCards()
    {
        for (int i = 1; i <= 5; i++)
        {
            RocketCard card = GetType().GetField("RocketCard" + i).GetValue(this) as RocketCard;
            if (card != null)
            {
                // Slots up to DropType.Value are filled and later ones hidden. With Value 3,
                // RocketCard1 to RocketCard3 show Cards[0] to Cards[2] and the last two are
                // hidden, so Cards must hold at least Value entries.
                if (i <= DropType.Value)
                {
                    card.gameObject.SetActive(true);

                    RocketCardModel cardModel = Cards[i - 1];
                    card.Populate(cardModel);
                }
                else
                {
                    card.gameObject.SetActive(false);
                }
            }
        }
    }

    private void OpenButton_OnClick()
    {
        PopulatePanes(false);
    }

    private void OpenMoreButton_OnClick()
    {
        Close();
    }

    private void AlbumButton_OnClick()
    {
        Close();
        // The album opens at the first card's album and collection, so Cards must not be empty.
        RocketCardManager.Instance.ShowAlbum(Cards[0].Collection.Album.Name, Cards[0].Collection.Name);
    }

    private void CloseButton_OnClick()
    {
        Close();
    }
}
