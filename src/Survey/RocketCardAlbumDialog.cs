/*
 * Pages through an album's card collections, one collection at a time. Init stores the user and
 * album, resets the index to the first collection, wires the four buttons, fills the view and logs
 * a view event. Every later change (left, right or JumpToCollection) moves CurrentCollectionIndex
 * and then calls PopulateView again. PopulateView rebuilds the collection image, the arrow
 * visibility, the card slots, the completion tag and the bonus text from Album.Collections at that
 * index.
 */
using System.Collections.Generic;

public class RocketCardAlbumDialog : DialogView
{
    public tk2dSprite CollectionImage;
    public tk2dSlicedSprite CollectionTextFrame;
    public tk2dSlicedSprite CollectionBackground;
    public tk2dUIItem CloseButton;
    public tk2dUIItem InfoButton;
    public tk2dUIItem LeftButton;
    public tk2dUIItem RightButton;
    public RocketCard RocketCard1;
    public RocketCard RocketCard2;
    public RocketCard RocketCard3;
    public RocketCard RocketCard4;
    public RocketCard RocketCard5;
    public RocketCard RocketCard6;
    public RocketCard RocketCard7;
    public RocketCard RocketCard8;
    public RocketCard RocketCard9;
    public RocketCard RocketCard10;
    public tk2dTextMesh CollectionText;
    public tk2dUIItem CompletedTag;
    
    protected Engine.User User;
    protected RocketCardAlbum Album;
    protected int CurrentCollectionIndex;

    public void Init(Engine.User user, RocketCardAlbum album)
    {
        User = user;
        Album = album;
        CurrentCollectionIndex = 0;

        SetListeners();
        PopulateView();

        StatsManager.Instance.LogEvent("RocketCardAlbumDialogView", new Dictionary<string, object> { { "Album", Album.Name } });
    }

    public void JumpToCollection(string collection)
    {
        // FindIndex returns -1 when no collection has that name, so an unknown name leaves the
        // current page as it is.
        int index = Album.Collections.FindIndex((c) => c.Name == collection);
        if (index >= 0 && index < Album.Collections.Count)
        {
            CurrentCollectionIndex = index;
            PopulateView();
        }
    }

    private void SetListeners()
    {
        LeftButton.OnClick += LeftButton_OnClick;
        RightButton.OnClick += RightButton_OnClick;
        CloseButton.OnClick += CloseButton_OnClick;
        InfoButton.OnClick += InfoButton_OnClick;
    }

    private void PopulateView()
    {
        // If Album.Collections is empty, this indexer throws, so Init needs an album with at least
        // one collection.
        RocketCardCollection collection = Album.Collections[CurrentCollectionIndex];

        PopulateImages(collection);
        PopulateButtons();
        PopulateCards(collection);
        PopulateOther(collection);
    }
    
    private void PopulateImages(RocketCardCollection collection)
    {
        CollectionImage.SetSprite(collection.ImageName);
    }

    private void PopulateButtons()
    {
        // Each arrow is hidden at its end of the list. With 3 collections, index 0 shows only
        // Right, index 1 shows both and index 2 shows only Left.
        LeftButton.gameObject.SetActive(CurrentCollectionIndex > 0);
        RightButton.gameObject.SetActive(CurrentCollectionIndex < Album.Collections.Count - 1);
    }

    private void PopulateCards(RocketCardCollection collection)
    {
        // Card i is shown in the public field named RocketCard + i, found by reflection, using
        // Cards[i - 1]. Only the fields RocketCard1 to RocketCard10 exist, so a collection may
        // hold at most ten cards.
        for (int i = 1; i <= collection.Cards.Count; i++)
        {
            RocketCard card = GetType().GetField("RocketCard" + i).GetValue(this) as RocketCard;
            if (card != null)
            {
                RocketCardModel cardModel = collection.Cards[i - 1];
                card.Populate(cardModel);
                // Cards the user has not collected are drawn grayed.
                card.GrayEffect(!cardModel.HasUserCollected(User));
            }
        }
    }

    private void PopulateOther(RocketCardCollection collection)
    {
        if (CompletedTag != null)
        {
            CompletedTag.gameObject.SetActive(collection.HasUserCollected(User));
        }
        
        // The bonus is formatted with thousands separators, so 250000 shows as 250,000.
        CollectionText.text = "Complete this set to earn " + string.Format("{0:n0}", collection.CompletionBonus) + 
                              " BONUS CREDITS! Collect as many FORTUNE CARDS until the event ends on NOVEMBER 30TH. Good Luck!";
    }

    private void LeftButton_OnClick()
    {
        // This guard matches the Left arrow's visibility rule, so the index never drops below 0.
        if (CurrentCollectionIndex > 0)
        {
            CurrentCollectionIndex--;
            PopulateView();
        }
    }

    private void RightButton_OnClick()
    {
        if (CurrentCollectionIndex < Album.Collections.Count - 1)
        {
            CurrentCollectionIndex++;
            PopulateView();
        }
    }

    private void CloseButton_OnClick()
    {
        Close();
    }

    private void InfoButton_OnClick()
    {
        // The album closes before RocketCardManager is asked to show the FTUE.
        Close();
        RocketCardManager.Instance.ShowFTUE(false);
    }
}
