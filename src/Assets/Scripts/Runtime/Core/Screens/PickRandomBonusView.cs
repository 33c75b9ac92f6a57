/*
 * Plays a pick board whose prizes are fixed before any pick. InitWinnings copies a queue of won
 * prizes and a queue of prizes for the unpicked items. Each click on a new item dequeues the next
 * won prize, whichever item was clicked. After the last won prize, the unpicked items are filled
 * from the second queue and dimmed, and the bonus completes. Subclasses change how a reveal looks
 * and how the total is added up.
 */
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

/// <summary>
/// A board of items to pick: each pick reveals the next prize the engine drew; when the picks are used up
/// the other items show what they held, dimmed.
/// </summary>
public class PickRandomBonusView : LegacyBonusView, IPickRandomBonusView
{
	public tk2dUIItem[] Items = new tk2dUIItem[0];
	public Color MissedColor = new Color(0.5f, 0.5f, 0.5f, 1f);

	private Queue<Resource> m_winnings = new Queue<Resource>();
	private Queue<Resource> m_miniPayout = new Queue<Resource>();
	private readonly List<tk2dUIItem> m_revealed = new List<tk2dUIItem>();
	private readonly List<Resource> m_won = new List<Resource>();
	private bool m_hooked;

	public void InitWinnings(Queue<Resource> winnings, Queue<Resource> miniPayout)
	{
		HookItems();
		Reset();
		// Both queues are copied, so dequeuing here leaves the caller's queues unchanged.
		m_winnings = new Queue<Resource>(winnings);
		m_miniPayout = new Queue<Resource>(miniPayout);
	}

	public override void Reset()
	{
		m_winnings.Clear();
		m_miniPayout.Clear();
		m_revealed.Clear();
		m_won.Clear();
		foreach (tk2dUIItem item in Items)
		{
			tk2dTextMesh text = item.GetComponentInChildren<tk2dTextMesh>();
			if (text != null)
			{
				text.color = Color.white;
			}
			SetText(text, string.Empty);
		}
		SetText(TotalWinText, string.Empty);
	}

	protected void HookItems()
	{
		if (m_hooked)
		{
			return;
		}
		m_hooked = true;
		foreach (tk2dUIItem item in Items)
		{
			item.OnClickUIItem += Item_OnClick;
		}
	}

	private void Item_OnClick(tk2dUIItem item)
	{
		// Clicks after the last prize, or on an item already revealed, do nothing.
		if (m_winnings.Count == 0 || m_revealed.Contains(item))
		{
			return;
		}

		Resource prize = m_winnings.Dequeue();
		m_won.Add(prize);
		Reveal(item, prize, true);
		ShowTotal(TotalOf(m_won));

		if (m_winnings.Count == 0)
		{
			foreach (tk2dUIItem other in Items.Where(i => !m_revealed.Contains(i)))
			{
				// Unpicked items beyond the number of miniPayout prizes stay blank.
				if (m_miniPayout.Count == 0)
				{
					break;
				}
				Reveal(other, m_miniPayout.Dequeue(), false);
			}
			Complete();
		}
	}

	protected virtual void Reveal(tk2dUIItem item, Resource prize, bool won)
	{
		m_revealed.Add(item);
		tk2dTextMesh text = item.GetComponentInChildren<tk2dTextMesh>();
		if (text != null)
		{
			text.color = won ? Color.white : MissedColor;
		}
		SetText(text, Util.GetResourceDisplayString(prize));
	}

	/// <summary>
	/// What the revealed prizes add up to (credits).
	/// </summary>
	protected virtual double TotalOf(List<Resource> won)
	{
		// Only credit prizes count. For example, 50 credits, a free spin and 25 credits give a
		// total of 75.
		return won.Where(r => r.Name == Payout.REWARD_CREDITS).Sum(r => r.Count);
	}
}
