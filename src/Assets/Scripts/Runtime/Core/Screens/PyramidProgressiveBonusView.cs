using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

/// <summary>
/// Climb the pyramid: a pick on the current level either moves up a level or reveals the prize (or the
/// progressive jackpot at the top) that ends the bonus. The prizes passed by are shown on their levels.
/// </summary>
public class PyramidProgressiveBonusView : LegacyBonusView, IProgressiveBonusView
{
	/// <summary>
	/// One object per level, bottom first; its tk2dUIItem children are that level's picks.
	/// </summary>
	public GameObject[] Levels = new GameObject[0];
	public string MoveUpText = "UP!";

	private Queue<Resource> m_picks = new Queue<Resource>();
	private Queue<Resource> m_passedPrizes = new Queue<Resource>();
	private int m_level;
	private bool m_done;
	private bool m_hooked;
	private readonly List<tk2dUIItem> m_picked = new List<tk2dUIItem>();

	public void InitWinnings(Queue<Resource> winnings, Queue<Resource> miniPayout)
	{
		Hook();
		Reset();
		m_picks = new Queue<Resource>(winnings);
		m_passedPrizes = new Queue<Resource>(miniPayout);
		m_done = false;
		EnableLevel(0);
	}

	public override void Reset()
	{
		m_picks.Clear();
		m_passedPrizes.Clear();
		m_level = 0;
		m_done = true;
		m_picked.Clear();
		foreach (tk2dUIItem item in Levels.SelectMany(l => l.GetComponentsInChildren<tk2dUIItem>(true)))
		{
			SetText(item.GetComponentInChildren<tk2dTextMesh>(), string.Empty);
		}
		SetText(TotalWinText, string.Empty);
	}

	private void Hook()
	{
		if (m_hooked)
		{
			return;
		}
		m_hooked = true;
		foreach (tk2dUIItem item in Levels.SelectMany(l => l.GetComponentsInChildren<tk2dUIItem>(true)))
		{
			item.OnClickUIItem += Item_OnClick;
		}
	}

	private void EnableLevel(int level)
	{
		for (int i = 0; i < Levels.Length; i++)
		{
			foreach (tk2dUIItem item in Levels[i].GetComponentsInChildren<tk2dUIItem>(true))
			{
				item.enabled = i == level && !m_done;
			}
		}
	}

	private void Item_OnClick(tk2dUIItem item)
	{
		if (m_done || m_picks.Count == 0 || m_level >= Levels.Length
		    || !Levels[m_level].GetComponentsInChildren<tk2dUIItem>(true).Contains(item))
		{
			return;
		}

		m_picked.Add(item);
		Resource pick = m_picks.Dequeue();
		tk2dTextMesh text = item.GetComponentInChildren<tk2dTextMesh>();
		Resource final = pick;
		if (pick.Name == "MoveUp")
		{
			SetText(text, MoveUpText);
			m_level++;
			EnableLevel(m_level);
			if (m_picks.Count > 0 && m_level < Levels.Length)
			{
				return;
			}
			// past the top: what is left pays without another choice
			final = m_picks.Count > 0 ? m_picks.Dequeue() : null;
		}
		else
		{
			SetText(text, Display(pick));
		}

		if (final != null)
		{
			SetText(TotalWinText, Display(final));
		}
		ShowPassedPrizes();
		m_done = true;
		EnableLevel(-1);
		Complete();
	}

	private static string Display(Resource prize)
	{
		return prize.Name == Payout.REWARD_CREDITS ? Util.CreditFormat(prize.Count, false, false, Util.DecimalFormat.NoDecimals) : prize.Name;
	}

	/// <summary>
	/// Shows on each level climbed the prize the player passed by, on an item not picked.
	/// </summary>
	private void ShowPassedPrizes()
	{
		for (int level = 0; level < Levels.Length && m_passedPrizes.Count > 0; level++)
		{
			Resource prize = m_passedPrizes.Dequeue();
			tk2dUIItem other = Levels[level].GetComponentsInChildren<tk2dUIItem>(true).FirstOrDefault(i => !m_picked.Contains(i));
			if (other != null)
			{
				SetText(other.GetComponentInChildren<tk2dTextMesh>(), Display(prize));
			}
		}
	}
}
