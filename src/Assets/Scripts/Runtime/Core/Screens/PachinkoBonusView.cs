/*
 * Runs the ball-drop bonus. Init sets the bet and ball count. Each press starts a Drop coroutine
 * for one ball. Each landing reports its PachinkoReward through OnReward and adds to the shown
 * total. Several balls can fall at once, so m_ballsLeft and m_ballsFalling together decide when
 * the bonus completes.
 */
using System;
using System.Collections;
using Engine;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// The ball drop: each press drops one of the balls the bonus gave; at each row of pegs the ball bounces left or
/// right, and the bin it lands in pays its multiplier of the bet.
/// </summary>
public class PachinkoBonusView : LegacyBonusView
{
	public tk2dUIItem DropButton;
	public GameObject BallPrefab;
	public Transform DropPoint;
	public int PegRows = 8;
	public float PegSpacingX = 20f;
	public float PegSpacingY = 20f;
	public float RowTime = 0.15f;
	public AudioClip PegHitSound;

	/// <summary>
	/// Multiplier of the bet paid by each bin, left to right (PegRows + 1 bins).
	/// </summary>
	public double[] BinMultipliers = new double[0];
	public tk2dTextMesh BallsText;

	private double m_bet;
	private int m_ballsLeft;
	private int m_ballsFalling;
	private double m_total;
	private bool m_hooked;

	public event Action<PachinkoReward> OnReward;

	public void Init(double bet, int balls)
	{
		if (!m_hooked)
		{
			m_hooked = true;
			DropButton.OnClick += DropButton_OnClick;
		}
		Reset();
		m_bet = bet;
		m_ballsLeft = balls;
		ShowBalls();
		// With no balls, the button stays hidden and the bonus completes at once.
		DropButton.gameObject.SetActive(balls > 0);
		if (balls <= 0)
		{
			Complete();
		}
	}

	private void DropButton_OnClick()
	{
		if (m_ballsLeft <= 0)
		{
			return;
		}
		m_ballsLeft--;
		m_ballsFalling++;
		ShowBalls();
		if (m_ballsLeft == 0)
		{
			DropButton.gameObject.SetActive(false);
		}
		UnityRunner.Instance.StartCoroutine(Drop());
	}

	private IEnumerator Drop()
	{
		Transform parent = DropPoint != null ? DropPoint.parent : transform;
		Vector3 position = DropPoint != null ? DropPoint.localPosition : Vector3.zero;
		GameObject ball = BallPrefab != null ? Util.InstantiateOnParent(BallPrefab, parent) : null;
		if (ball != null)
		{
			ball.transform.localPosition = position;
		}

		int rights = 0;
		for (int row = 0; row < PegRows; row++)
		{
			// Each row is an even left or right bounce, so the number of rights (0 to PegRows)
			// chooses the bin. Middle bins are the most likely.
			bool right = UnityEngine.Random.value >= 0.5f;
			if (right)
			{
				rights++;
			}
			// Each bounce moves half a peg spacing sideways and one row down. With both spacings
			// at 20, three rights and one left end 20 to the right of the drop point and 80 below
			// it.
			position += new Vector3(right ? PegSpacingX / 2f : -PegSpacingX / 2f, -PegSpacingY, 0f);
			if (ball != null)
			{
				HOTween.To(ball.transform, RowTime, new TweenParms().Prop("localPosition", position));
			}
			if (PegHitSound != null)
			{
				SlotsAudioManager.Instance.Play(PegHitSound, 1f, 0f, -1f);
			}
			yield return new WaitForSeconds(RowTime);
		}

		// The count of rights indexes BinMultipliers. A shorter array clamps to its last bin, and
		// an empty array pays 0. For example, five rights with BinMultipliers[5] of 2 and a bet of
		// 100 pays 200.
		double multiplier = BinMultipliers.Length > 0 ? BinMultipliers[Mathf.Min(rights, BinMultipliers.Length - 1)] : 0;
		Resource reward = new Resource { Name = Payout.REWARD_CREDITS, Count = multiplier * m_bet };
		m_total += reward.Count;
		ShowTotal(m_total);
		if (OnReward != null)
		{
			OnReward(new PachinkoReward { Reward = reward });
		}

		if (ball != null)
		{
			Destroy(ball);
		}
		m_ballsFalling--;
		// Completion waits for the last falling ball to land, not just the last press.
		if (m_ballsLeft == 0 && m_ballsFalling == 0)
		{
			Complete();
		}
	}

	private void ShowBalls()
	{
		SetText(BallsText, m_ballsLeft.ToString());
	}

	public override void Reset()
	{
		m_ballsLeft = 0;
		m_total = 0;
		SetText(TotalWinText, string.Empty);
		SetText(BallsText, string.Empty);
	}
}
