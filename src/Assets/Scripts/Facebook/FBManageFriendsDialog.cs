/*
 * Lists Facebook friends so the player can send gifts or invites, either to one row at a time or
 * in bulk to the ticked rows. Friend lists arrive through FacebookManager callbacks: app friends
 * for the playing tab, non-app friends for the suggested tab, or local search results. Each list
 * goes to Populate, which rebuilds the FBFriendCell rows and leaves out anyone with an entry in
 * the user's PendingGiftSends. Checkbox toggles keep SelectedFriends in step with the rows, and
 * the send button's enabled look follows that list. Every send stamps the friend id with the
 * current time in PendingGiftSends, and Start drops stamps older than a day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;
using Engine;
using UnityEngine;

public class MFSDialog : MonoBehaviour
{
    public tk2dUIScrollableArea ScrollArea;
    public GameObject NoFriendsDisplay;
    public tk2dUIToggleButton SelectAllToggle;
    public tk2dUIToggleButton PlayingToggle;
    public tk2dUIToggleButton SuggestedToggle;
    public tk2dUITextInput SearchBox;
    public tk2dUIItem SendAllButton;
    public FBFriendCell FriendCellPrefab;
    public GameObject Loading;

    /// <summary>
    /// Rows on screen, in display order. Row i sits at y = i * -60 - 30, which lets ClearCell
    /// reposition the rows after a removed one by index alone.
    /// </summary>
    private List<FBFriendCell> FriendCells;
    /// <summary>
    /// Users whose checkboxes are on; the bulk send reads this list. Start and ClearContent replace
    /// it with a new empty list.
    /// </summary>
    private List<FBUser> SelectedFriends;
    /// <summary>
    /// The filtered list of at most 50 users behind the current rows. Checkbox_OnToggle compares
    /// the selection count against it to decide the select-all state.
    /// </summary>
    private List<FBUser> PopulatedFriends;

    /// <summary>
    /// The first gift from FacebookGiftConfig. It stays null when no config exists, and then the
    /// bulk send logs and sends nothing.
    /// </summary>
    private OpenGraphGift GiftConfig;
    
    private void Start()
    {
        if (SendAllButton != null)
        {
            SendAllButton.OnClick += SendButton_OnClick;
        }
        var facebookGiftConfig = PlatformConstants.GetConfig<FacebookGiftConfig>();

        if (facebookGiftConfig != null)
        {
            GiftConfig = facebookGiftConfig.Gifts[0];
        }

        if (NoFriendsDisplay != null && PlayingToggle.IsOn)
        {
            NoFriendsDisplay.SetActive(false);
        }

        // Selection starts empty; it is filled only as checkboxes report toggles.
        SelectedFriends = new List<FBUser>();

        // Clear out pending send requests that are over a day old
        UserManager.Instance.User.PendingGiftSends = UserManager.Instance.User.PendingGiftSends
            .Where(pair => Util.DaysSinceDate(pair.Value) < 1)
            .ToDictionary(pair => pair.Key, pair => pair.Value);
    }

    /// <summary>
    /// Turning select-all on sets every row's checkbox but does not add to SelectedFriends here;
    /// users are added only through Checkbox_OnToggle. Turning it off unticks the rows and empties
    /// the list directly.
    /// </summary>
    public void SelectAllOnToggle(tk2dUIToggleButton obj)
    {
        if (SelectAllToggle.IsOn)
        {
            foreach (var cell in FriendCells)
            {
                cell.Checkbox.IsOn = true;
            }

            SelectAllToggle.IsOn = true;
        }
        else
        {
            foreach (var cell in FriendCells)
            {
                cell.Checkbox.IsOn = false;
            }
            this.SelectedFriends.Clear();
            SelectAllToggle.IsOn = false;
        }

        EnableSendButton(SelectedFriends.Count > 0);
    }

    /// <summary>
    /// Bulk send of the ticked friends. It returns at once when nothing is selected.
    /// </summary>
    private void SendButton_OnClick()
    {
        if (SelectedFriends.Count == 0)
        {
            return;
        }

        // The ids are captured before the asynchronous send, so the completion callback stamps
        // exactly the recipients that were sent.
        var toRecipients = SelectedFriends.Select(f => f.Id).ToArray();

        if (GiftConfig != null)
        {
            StatsManager.Instance.LogEvent("sendGiftAllClick", new Dictionary<string, object>
            {
                { "displayToggle", PlayingToggle.IsOn ? "playing" : "suggested" },
                { "selectToggle", SelectAllToggle.IsOn ? 1 : 0 },
                { "searchActive", string.IsNullOrEmpty(SearchBox.Text) ? 0 : 1 },
                { "friendIds", toRecipients }
            }, false, 0L, false, toRecipients.Length);

            // On completion each recipient gets a PendingGiftSends stamp, select-all is reset and
            // the list is rebuilt, so Populate's filter drops the friends just sent to.
            FacebookManager.Instance.SendGift(GiftConfig.ObjectId, GiftConfig.Message, toRecipients, GiftConfig.Title, GiftConfig.Data,
                () =>
                {
                    foreach (var friendId in toRecipients)
                    {
                        UserManager.Instance.User.PendingGiftSends[friendId] = DateTime.Now;

                        // Reset all back to unselected
                        SelectAllToggle.IsOn = false;

                        ConditionallySetDefaultList();
                    }
                });
        }
    }

    /// <summary>
    /// Wipes the rows and the selection before a rebuild and shows the Loading object, which
    /// Populate hides again. Without a scroll area or content container it returns before touching
    /// the selection.
    /// </summary>
    private void ClearContent()
    {
        if (ScrollArea == null)
            return;

        if (ScrollArea.contentContainer == null)
            return;

        SelectedFriends = new List<FBUser>();
        if (Loading != null)
        {
            Loading.SetActive(true);
        }
        // Unity's Destroy takes effect only after the current frame, so childCount stays fixed
        // during this loop and indexing by i reaches every child.
        for (int i = 0; i < ScrollArea.contentContainer.transform.childCount; i++)
        {
            Destroy(ScrollArea.contentContainer.transform.GetChild(i).gameObject);
        }

        // The handlers are detached from the old cells so that rows being destroyed no longer feed
        // Checkbox_OnToggle.
        if (FriendCells != null)
        {
            foreach (var friendCell in FriendCells)
            {
                if (friendCell.Checkbox != null)
                {
                    friendCell.Checkbox.OnToggle -= Checkbox_OnToggle;
                }
            }
        }
    }

    /// <summary>
    /// Entry point for showing the dialog. It re-enables search, picks the search results or the
    /// default tab, and starts with the send button disabled.
    /// </summary>
    public void Init()
    {
        ClearContent();
        SearchBox.enabled = true;
        ConditionallySetDefaultList();
        EnableSendButton(false);
    }

    /// <summary>
    /// Rebuilds the rows from the given users. For example, 80 users of whom 5 have pending sends
    /// leaves 75, and only the first 50 of those are shown.
    /// </summary>
    public void Populate(List<FBUser> tabUsers)
    {
        ClearContent();
        if (Loading != null)
        {
            Loading.SetActive(false);
        }
        SelectAllToggle.IsOn = false;
        // The button reads SEND INVITES on the suggested tab and SEND GIFTS otherwise.
        UpdateSendText(SuggestedToggle.IsOn);
        EnableSendButton(false);

        if (FriendCellPrefab == null)
        {
            Debug.LogError("No FriendCellPrefab assigned in MFSDialog");
            return;
        }

        if (ScrollArea == null || ScrollArea.contentContainer == null)
        {
            Debug.LogError("No content container in scroll area in MFSDialog");
            return;
        }

        PopulatedFriends = tabUsers
            .Where(u => !UserManager.Instance.User.PendingGiftSends.ContainsKey(u.Id))
            .Take(50)
            .ToList();

        // With no rows, the empty-state display appears only on the playing tab. The suggested tab
        // and search results show nothing.
        if (PopulatedFriends.Count == 0)
        {
            // Only show if on the playing tab 
            if (NoFriendsDisplay != null && PlayingToggle.IsOn)
            {
                NoFriendsDisplay.SetActive(true);
            }
            return;
        }

        FriendCells = new List<FBFriendCell>();
        for (int i = 0; i < PopulatedFriends.Count; i++)
        {
            var friend = PopulatedFriends[i];

            // Rows are stacked 60 units apart: row 0 at y = -30, row 1 at -90, row 2 at -150.
            var row = Instantiate(FriendCellPrefab, Vector3.zero, Quaternion.identity) as FBFriendCell;
            // Each row's own send action calls SendGiftCallback with that same row.
            row.Populate(friend, () => SendGiftCallback(row), SuggestedToggle.IsOn);
            row.transform.parent = ScrollArea.contentContainer.transform;
            row.transform.localPosition = new Vector3(0, i * -60 - 30);

            if (row.Checkbox != null)
            {
                row.Checkbox.OnToggle += Checkbox_OnToggle;
            }
        
            FriendCells.Add(row);
        }
        // Scrolls back to the top, then sets the content length to the measured length minus 60.
        ScrollArea.Value = 0;
        ScrollArea.ContentLength = ScrollArea.MeasureContentLength() - 60;
    }

    public void ClearButtonPressed()
    {
        SearchBox.Text = string.Empty;
        ConditionallySetDefaultList();
    }

    /// <summary>
    /// Search text turns off both tab toggles and shows the matches; empty text falls back to the
    /// default list.
    /// </summary>
    public void OnSearch()
    {
        if (string.IsNullOrEmpty(SearchBox.Text))
        {
            ConditionallySetDefaultList();
        }
        else
        {
            SuggestedToggle.IsOn = false;
            PlayingToggle.IsOn = false;
            Populate(FacebookManager.Instance.LocalUser.SearchFriends(SearchBox.Text));
        }
    }

    /// <summary>
    /// Shows default list (friends playing AL, or people the player hasn't sent requests to)
    /// subject to conditions (e.g. there's a search term, the list is empty and should show something else, etc.)
    /// </summary>
    private void ConditionallySetDefaultList()
    {
        if (SearchBox != null && !String.IsNullOrEmpty(SearchBox.Text))
        {
            Populate(FacebookManager.Instance.LocalUser.SearchFriends(SearchBox.Text));
        }
        else
        {
            // App friends are fetched here only to choose a tab; the chosen toggle fetches its own
            // list again for Populate. A null list leaves the dialog unchanged. For example, 3 app
            // friends who all have pending sends lead to the suggested tab.
            FacebookManager.Instance.GetAppFriends(list =>
            {
                if (list == null)
                {
                    return;
                }

                /* If list is not empty, and there's at least one person in the list that doesn't have an outstanding gift send, show that list
                   Otherwise show suggested list */
                if (list.Count > 0 && list.Exists(u => !UserManager.Instance.User.PendingGiftSends.ContainsKey(u.Id)))
                {
                    PlayingOnToggle();
                }
                else
                {
                    SuggestedOnToggle();
                }
            });
        }
    }

    public void InviteMoreClicked()
    {
        SuggestedOnToggle();
    }

    /// <summary>
    /// The optional parameter lets this serve both as a toggle handler and as a direct call. It
    /// clears the search, sets the toggles and shows app friends.
    /// </summary>
    public void PlayingOnToggle(tk2dUIToggleButton obj = null)
    {
        SearchBox.Text = string.Empty;
        SuggestedToggle.IsOn = false;
        PlayingToggle.IsOn = true;
        FacebookManager.Instance.GetAppFriends(Populate);
    }

    /// <summary>
    /// Same as PlayingOnToggle for non-app friends, and it also hides the empty-state display.
    /// </summary>
    public void SuggestedOnToggle(tk2dUIToggleButton obj = null)
    {
        SearchBox.Text = string.Empty;
        if (NoFriendsDisplay != null)
        {
            NoFriendsDisplay.SetActive(false);
        }
        SuggestedToggle.IsOn = true;
        PlayingToggle.IsOn = false;
        FacebookManager.Instance.GetNonAppFriends(Populate);
    }

    /// <summary>
    /// Single-row send. Unlike the bulk path, the friend is stamped as pending before the send
    /// completes. The row is removed only in the completion callback, but the selection is updated
    /// right away.
    /// </summary>
    private void SendGiftCallback(FBFriendCell cell)
    {
        UserManager.Instance.User.PendingGiftSends[cell.User.Id] = DateTime.Now;

        StatsManager.Instance.LogEvent("sendGiftSingleClick", new Dictionary<string, object>
        {
            { "displayToggle", PlayingToggle.IsOn ? "playing" : "suggested" },
            { "searchActive", string.IsNullOrEmpty(SearchBox.Text) ? 0 : 1 },
            { "friendId", cell.User.Id }
        });

        FacebookManager.Instance.SendGift(GiftConfig.ObjectId, 
            GiftConfig.Message, 
            new[] { cell.User.Id }, 
            GiftConfig.Title, 
            GiftConfig.Data,
            () =>
        {
            if (PopulatedFriends.Contains(cell.User))
            {
                PopulatedFriends.Remove(cell.User);
            }

            ClearCell(cell);
        });

        // Make sure we're not still tracking this friend if we previously selected their checkbox
        if (SelectedFriends.Contains(cell.User))
        {
            SelectedFriends.Remove(cell.User);
        }
    }

    /// <summary>
    /// Removes a row from FriendCells, destroys it and moves every later row up one slot. Unknown
    /// or null cells are ignored.
    /// </summary>
    private void ClearCell(FBFriendCell cell, bool animate = true)
    {
        if (cell == null || FriendCells == null)
        {
            return;
        }

        var index = FriendCells.IndexOf(cell);
        if (index < 0)
        {
            return;
        }

        FriendCells.Remove(cell);

        Destroy(cell.gameObject);

        // With no rows left there is nothing to shift.
        if (FriendCells.Count == 0)
        {
            return;
        }

        // Rebalance friend list positions

        if ( ! animate)
        {
            return;
        }

        // Only rows from the removed index onward move. For example, removing index 2 of 5 moves
        // the old rows 3 and 4 to y = -150 and -210.
        for (var i = index; i < FriendCells.Count; i++)
        {
            var item = FriendCells[i];
            if (item == null || item.transform == null)
            {
                continue;
            }

            item.transform.localPosition = new Vector3(0, i * -60 - 30);
        }
    }

    /// <summary>
    /// Maps the toggled checkbox back to its row. Ticking adds the user and turns select-all on
    /// when every populated friend is selected, for example 3 of 3. Unticking removes the user and
    /// turns select-all off.
    /// </summary>
    private void Checkbox_OnToggle(tk2dUIToggleButton obj)
    {
        var cell = FriendCells.FirstOrDefault(c => c.Checkbox == obj);

        if (cell == null)
        {
            return;
        }

        if (obj.IsOn)
        {
            SelectedFriends.Add(cell.User);
            SelectAllToggle.IsOn = SelectedFriends.Count == PopulatedFriends.Count;
        }
        else
        {
            SelectedFriends.Remove(cell.User);
            SelectAllToggle.IsOn = false;
        }

        EnableSendButton(SelectedFriends.Count > 0);
    }

    /// <summary>
    /// The label changes only while the send button's object is active.
    /// </summary>
    private void UpdateSendText(bool isInvite)
    {
        if (SendAllButton != null 
            && SendAllButton.gameObject != null 
            && SendAllButton.gameObject.activeSelf)
        {
            var textMesh = SendAllButton.GetComponentInChildren<tk2dTextMesh>();
            
            if (textMesh != null)
            {
                textMesh.text = isInvite ? "SEND INVITES" : "SEND GIFTS";
            }            
        }
    }

    /// <summary>
    /// Enabling or disabling the collider turns click input on or off, and the sprite swaps between
    /// green and gray to match.
    /// </summary>
    private void EnableSendButton(bool enable)
    {
        var buttonSprite = enable ? "ui_button_chrome_green" : "ui_button_chrome_gray";

        if (SendAllButton != null)
        {
            SendAllButton.GetComponent<Collider>().enabled = enable;

            var sprite = SendAllButton.GetComponentInChildren<tk2dSlicedSprite>();

            if (sprite != null)
            {
                sprite.SetSprite(buttonSprite);
            }
        }
    }

}
