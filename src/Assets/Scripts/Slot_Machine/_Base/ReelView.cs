/*
 * Scrolls a strip of symbols behind a window of rows, driven by a fractional strip position.
 * Update lowers m_position each frame by speed × deltaTime, measured in symbols per second.
 * Refresh then lays out VisibleSymbols + 1 pooled views from that position. CompleteSpinAt moves
 * the position a fixed distance past the target and sets the stopping flag. Update snaps to the
 * target once the next step would reach it, optionally plays a bounce tween, and raises
 * OnSpinCompleted. Sticky views sit in a separate dictionary, above the strip rows. Symbols,
 * VisibleSymbols and Size must be set before rows can be placed.
 */
using System;
using System.Collections.Generic;
using Engine;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// A legacy reel: a strip of symbols (the config layout of this reel) scrolled behind a window of visible rows.
/// </summary>
public class ReelView : MonoBehaviour
{
	public SymbolView SymbolPrefab;
	public float DefaultSpeed = 20f;
	public float AccelerationTime = 0.25f;
	public float BounceDistance = 0.15f;
	public float BounceTime = 0.12f;

	/// <summary>
	/// Symbols the strip still scrolls after a stop is ordered (more on an anticipated reel).
	/// </summary>
	public int StopDistance = 4;
	public int AnticipationDistance = 30;

	private readonly List<SymbolView> m_rows = new List<SymbolView>();
	private List<WeightedSymbol> m_symbols;
	/// <summary>
	/// The integer part is the strip index of the top row, and the fraction shifts every row by
	/// that share of a row height. While stopping it is left unwrapped, so it can exceed the strip
	/// length.
	/// </summary>
	private double m_position;
	private float m_speed;
	private float m_targetSpeed;
	private float m_spinTime;
	private bool m_accelerate;
	private bool m_spinning;
	private bool m_stopping;
	private int m_stopAt;
	private bool m_bounce;
	private bool m_showSpinningSymbols = true;
	private Tweener m_bounceTween;
	private Vector3 m_restPosition;
	private readonly Dictionary<int, SymbolView> m_stickyViews = new Dictionary<int, SymbolView>();

	public event EventHandler OnSpinCompleted;

	public tk2dSpriteCollectionData ArtSet { get; set; }
	public Vector2 Size { get; set; }
	public int ReelIndex { get; set; }
	public SlotConfig SlotConfig { get; set; }
	public int VisibleSymbols { get; set; }
	public string SymbolBG { get; set; }
	public string MachineName { get; set; }

	public List<WeightedSymbol> Symbols
	{
		get { return m_symbols; }
		set
		{
			m_symbols = value;
			Refresh();
		}
	}

	/// <summary>
	/// Index in the strip of the symbol on the top visible row.
	/// </summary>
	public int ReelPosition
	{
		// For example, 12.6 on a 10-symbol strip floors to 12 and wraps to 2.
		get { return Wrap((int)Math.Floor(m_position)); }
		set
		{
			m_position = Wrap(value);
			Refresh();
		}
	}

	private float RowHeight
	{
		// RowHeight is 0 when VisibleSymbols is 0, which also stops the bounce in Land.
		get { return VisibleSymbols > 0 ? Size.y / VisibleSymbols : 0f; }
	}

	public void StartSpin()
	{
		StartSpin(DefaultSpeed, true);
	}

	/// <summary>
	/// Starts scrolling; with <paramref name="accelerate"/> the reel speeds up over AccelerationTime.
	/// </summary>
	public void StartSpin(float speed, bool accelerate = true)
	{
		KillBounce();
		m_targetSpeed = speed;
		m_accelerate = accelerate;
		// With acceleration the speed starts at 0, and Update ramps it up.
		m_speed = accelerate ? 0f : speed;
		m_spinTime = 0f;
		m_spinning = true;
		m_stopping = false;
		StopAllSymbolAnimations();
		SetBlur(m_showSpinningSymbols);
	}

	public void ChangeReelSpeeds(float speed)
	{
		m_targetSpeed = speed;
		// Setting the current speed as well skips the ramp in Update, because that ramp only runs
		// while the speed is below the target.
		m_speed = speed;
	}

	/// <summary>
	/// Whether spinning symbols are drawn blurred.
	/// </summary>
	public void ShowSpinningSymbols(bool show)
	{
		m_showSpinningSymbols = show;
		SetBlur(show && m_spinning);
	}

	public void CompleteSpinAt(int position)
	{
		CompleteSpinAt(position, true, null);
	}

	/// <summary>
	/// Orders the reel to land on <paramref name="position"/>: it scrolls StopDistance more symbols
	/// (AnticipationDistance when this reel is anticipated) and lands exactly there.
	/// </summary>
	public void CompleteSpinAt(int position, bool bounce, List<int> anticipationReels = null)
	{
		// An empty strip cannot scroll, so completion is raised at once, inside this call.
		if (m_symbols == null || m_symbols.Count == 0)
		{
			m_spinning = false;
			RaiseSpinCompleted();
			return;
		}

		int distance = anticipationReels != null && anticipationReels.Contains(ReelIndex) ? AnticipationDistance : StopDistance;
		m_stopAt = Wrap(position);
		// For example, target 7 with StopDistance 4 puts the position at 11, and the reel counts
		// down four symbols to 7. A target of 0 gives 4 rather than a wrapped value, so the
		// countdown never crosses the wrap point.
		m_position = m_stopAt + distance;
		m_bounce = bounce;
		m_stopping = true;
		// A reel that is not yet spinning starts at full speed with no ramp, so it can cover the
		// stop distance right away.
		if (!m_spinning)
		{
			m_spinning = true;
			m_speed = m_targetSpeed > 0 ? m_targetSpeed : DefaultSpeed;
		}
		Refresh();
	}

	public void CancelSpinAnimation()
	{
		KillBounce();
		m_spinning = false;
		m_stopping = false;
		m_speed = 0f;
		SetBlur(false);
	}

	public void DimEverything()
	{
		foreach (SymbolView row in m_rows)
		{
			row.ShaderAmount = 0.3f;
		}
	}

	public void StopAllSymbolAnimations()
	{
		foreach (SymbolView row in m_rows)
		{
			row.StopAnimation();
			row.ShaderAmount = 1f;
		}
	}

	public SymbolView GetSymbolAtRelative(int row)
	{
		EnsureRows();
		SymbolView sticky;
		if (m_stickyViews.TryGetValue(row, out sticky))
		{
			return sticky;
		}
		// A sticky view takes precedence over the strip row; rows outside the range give null.
		return row >= 0 && row < m_rows.Count ? m_rows[row] : null;
	}

	/// <summary>
	/// Keeps <paramref name="symbol"/> on visible row <paramref name="row"/>, over the scrolling strip, until the sticky symbols are cleared.
	/// </summary>
	public void SetStickySymbol(int row, Symbol symbol)
	{
		SymbolView view;
		if (!m_stickyViews.TryGetValue(row, out view))
		{
			view = CreateSymbolView();
			if (view == null)
			{
				return;
			}
			m_stickyViews[row] = view;
		}
		view.Symbol = symbol;
		view.SetParts(1, 0, 0);
		view.CurrentStickyPos = row;
		// The y value centres the view on its row. With Size.y 3 and 3 rows (height 1), row 0 sits
		// at 1 and row 2 at −1. The z of −0.1 sets it apart from the strip rows at 0.
		view.transform.localPosition = new Vector3(0f, Size.y / 2f - RowHeight / 2f - row * RowHeight, -0.1f);
	}

	public void ClearStickySymbols()
	{
		foreach (SymbolView view in m_stickyViews.Values)
		{
			if (view != null)
			{
				SymbolViewPool.Instance.ReleaseSymbolView(view);
			}
		}
		m_stickyViews.Clear();
	}

	private void Update()
	{
		if (!m_spinning || m_symbols == null || m_symbols.Count == 0)
		{
			return;
		}

		m_spinTime += Time.deltaTime;
		if (m_accelerate && m_speed < m_targetSpeed)
		{
			// The ramp is linear. With a target of 20 and AccelerationTime 0.25, after 0.1 s the
			// speed is 8.
			m_speed = AccelerationTime > 0f ? Mathf.Min(m_targetSpeed, m_targetSpeed * m_spinTime / AccelerationTime) : m_targetSpeed;
		}

		double step = m_speed * Time.deltaTime;
		// Landing snaps to the target instead of overshooting when this frame's step would reach
		// or pass it.
		if (m_stopping && m_position - step <= m_stopAt)
		{
			Land();
			return;
		}

		m_position -= step;
		if (!m_stopping)
		{
			// This keeps the free-scrolling position in [0, count); for example −0.3 on 10 symbols
			// becomes 9.7. It is skipped while stopping so the countdown to m_stopAt stays
			// continuous.
			m_position = m_position - Math.Floor(m_position / m_symbols.Count) * m_symbols.Count;
		}
		Refresh();
	}

	private void Land()
	{
		m_position = m_stopAt;
		m_spinning = false;
		m_stopping = false;
		m_speed = 0f;
		SetBlur(false);
		Refresh();

		if (m_bounce && RowHeight > 0f)
		{
			m_restPosition = transform.localPosition;
			// The reel drops BounceDistance rows (0.15 × row height 1 = 0.15 units) and eases
			// back. OnSpinCompleted fires only when the tween ends.
			transform.localPosition = m_restPosition - new Vector3(0f, BounceDistance * RowHeight, 0f);
			m_bounceTween = HOTween.To(transform, BounceTime, new TweenParms()
				.Prop("localPosition", m_restPosition)
				.Ease(EaseType.EaseOutBack)
				.OnComplete(RaiseSpinCompleted));
		}
		else
		{
			RaiseSpinCompleted();
		}
	}

	private void RaiseSpinCompleted()
	{
		// Dropping the tween reference stops a later KillBounce from snapping the position back.
		m_bounceTween = null;
		if (OnSpinCompleted != null)
		{
			OnSpinCompleted(this, EventArgs.Empty);
		}
	}

	private void KillBounce()
	{
		if (m_bounceTween != null)
		{
			m_bounceTween.Kill();
			m_bounceTween = null;
			// Restoring the rest position keeps an interrupted bounce from leaving the reel
			// offset.
			transform.localPosition = m_restPosition;
		}
	}

	private void SetBlur(bool blurred)
	{
		foreach (SymbolView row in m_rows)
		{
			row.SetBlurred(blurred);
		}
	}

	private void EnsureRows()
	{
		// One extra row is kept for the symbol that is partly visible while scrolling.
		while (m_rows.Count < VisibleSymbols + 1)
		{
			SymbolView view = CreateSymbolView();
			if (view == null)
			{
				return;
			}
			m_rows.Add(view);
		}
	}

	private SymbolView CreateSymbolView()
	{
		if (SymbolPrefab == null)
		{
			return null;
		}
		SymbolView view = SymbolViewPool.Instance.GetSymbolView(SymbolPrefab);
		view.transform.parent = transform;
		view.transform.localScale = Vector3.one;
		view.CurrentReelIndex = ReelIndex;
		if (ArtSet != null && view.Sprite != null)
		{
			view.Sprite.Collection = ArtSet;
		}
		return view;
	}

	/// <summary>
	/// Puts the strip symbols under the window; while scrolling one more symbol is partly visible.
	/// </summary>
	private void Refresh()
	{
		if (m_symbols == null || m_symbols.Count == 0 || VisibleSymbols <= 0)
		{
			return;
		}
		EnsureRows();

		int top = (int)Math.Floor(m_position);
		float fraction = (float)(m_position - top);
		float rowHeight = RowHeight;
		for (int i = 0; i < m_rows.Count; i++)
		{
			SymbolView view = m_rows[i];
			WeightedSymbol weighted = m_symbols[Wrap(top + i)];
			view.Symbol = weighted.Symbol;
			view.SetParts(weighted.TotalPieces, weighted.SubPiecePosition, 0);
			view.SymbolBGName = SymbolBG;
			// The extra row is hidden when the strip is exactly aligned (fraction 0).
			view.gameObject.SetActive(i < VisibleSymbols || fraction > 0f);
			// For example, at position 2.25 with Size.y 3 and row height 1, row 0 sits at 1 + 0.25
			// = 1.25, a quarter row up.
			view.transform.localPosition = new Vector3(0f, Size.y / 2f - rowHeight / 2f - (i - fraction) * rowHeight, 0f);
		}
	}

	private int Wrap(int index)
	{
		if (m_symbols == null || m_symbols.Count == 0)
		{
			return index;
		}
		int count = m_symbols.Count;
		// The double modulo handles negatives: −1 on 10 symbols gives 9.
		return ((index % count) + count) % count;
	}

	private void OnDestroy()
	{
		foreach (SymbolView row in m_rows)
		{
			if (row != null)
			{
				SymbolViewPool.Instance.ReleaseSymbolView(row);
			}
		}
		m_rows.Clear();
		// Sticky views go back to the pool too.
		ClearStickySymbols();
	}
}
