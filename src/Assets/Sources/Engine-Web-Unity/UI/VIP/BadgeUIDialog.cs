/*
 * Shows the user's challenge badges as a scrolling grid. Init collects each badge's ChallengeData,
 * adds the active challenge's data if it is missing, reverses the order, and instantiates one
 * BadgeUIItem per entry, four to a row. It then sizes the scroll area and logs a view event. The
 * close button raises OnClose before closing the dialog.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;
using System;
using System.Linq;

public class BadgeUIDialog : DialogView
{
	public tk2dUIScrollableArea ScrollingArea;
	public GameObject ScrollingPanel;
	public BadgeUIItem BadgeUIItemPrefab;

	public GameObject Backing;
	public GameObject TopMask;
	public GameObject BottomMask;
	public GameObject Title;

	public tk2dTextMesh ComingSoonText;

	public tk2dUIItem CloseButton;

	private List<ChallengeData> ChallengeDataList;

	public event System.Action OnClose;

	private void Awake()
	{
		CloseButton.OnClick += CloseButton_OnClick;
	}

	// Use this for initialization
	private void Start()
	{
	}	

	public void Init(string source)
	{
		ChallengeDataList = new List<ChallengeData>();

		// Only the values of the returned keyed collection are kept, in its enumeration order.
		var badgeList = ChallengeManager.Instance.GetBadges(UserManager.Instance.User.Challenges);

		foreach(var item in badgeList)
        {
			ChallengeDataList.Add(item.Value);
        }

		// Check if an active badge is in the top.
		if(ChallengeManager.Instance.ActiveChallenge != null && !ChallengeDataList.Contains(UserManager.Instance.User.Challenges[ChallengeManager.Instance.ActiveChallenge.Key])){
			ChallengeDataList.Add(UserManager.Instance.User.Challenges[ChallengeManager.Instance.ActiveChallenge.Key]);
        }
		
		ChallengeDataList.Reverse();

		var addendum = 0f;
		// With no active challenge, the coming-soon text is shown and the grid and content length
		// are shifted by -40 to make room for it.
		if (ChallengeManager.Instance.ActiveChallenge == null)
		{
			ComingSoonText.gameObject.SetActive(true);
			addendum = -40f;
		}
		else
		{
			ComingSoonText.gameObject.SetActive(false);
			addendum = 0f;
		}

		int row = 0;
		int gutter = 20;
		// Each cell is 110 plus a 20 gutter, giving a 130 step between cells.
		float baseWidth = 110 + gutter;
		float baseHeight = 110 + gutter;
		int columns = 4;
        // -1.5 × 130 = -195, so the four columns sit at -195, -65, 65 and 195, centred on zero.
        var offsetX = 0f - (baseWidth * 1.5f);

        int col = 0;

		foreach(ChallengeData data in ChallengeDataList)
        {
			var item = GameObject.Instantiate(BadgeUIItemPrefab, Vector3.zero, Quaternion.identity) as BadgeUIItem;
			item.transform.parent = ScrollingPanel.transform;
			item.transform.localPosition = new Vector3(offsetX + (baseWidth * col), addendum + (row * baseHeight * -1), -1);
			item.transform.localScale = new Vector3(1,1,1);

			// row * columns + col is the item's running position (0, 1, 2, …), which the item uses
			// to pick its tilt.
			item.Init(data, row * columns + col);

			col++;
			if(col >= columns)
            {
				col = 0;
				row++;
            }
        }

		// max(ceil(count / 4) - 1, 1) × 130 + addendum. Example: 10 items with an active challenge
		// gives ceil(2.5) = 3, then 2 × 130 = 260. With no items and no active challenge it gives
		// 1 × 130 - 40 = 90.
		ScrollingArea.ContentLength = (Math.Max((float)Math.Ceiling((float)ChallengeDataList.Count / (float)columns) - 1f, 1f) * baseHeight) + addendum;

		StatsManager.Instance.LogEvent("challengeBookViewed", new Dictionary<string, object>() {
			{ "source", source },
		});
    }

	public override void Open()
	{
		base.Open();
	}

    public override void Close()
    {
        base.Close();
    }

    /// <summary>
    /// Subscribers are notified before the dialog closes.
    /// </summary>
    private void CloseButton_OnClick()
    {
		if (OnClose != null)
		{
			OnClose();
		}

		Close();
	}

}
