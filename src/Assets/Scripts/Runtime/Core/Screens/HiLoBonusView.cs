/*
 * Shows the higher-or-lower bonus for the states that run it. Init wires the Hi/Lo buttons once
 * and fills the reward ladder. DisplayValue flips the drawn card and raises OnDisplayCompleted
 * after DisplayTime. SetButtonState decides which guesses are accepted. GameOver shows the reward
 * and completes the bonus. A guess reaches OnHiLoChoice only while its side is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// Higher or lower: shows the card the states draw, the reward ladder and the Hi/Lo buttons, and reports the guess.
/// </summary>
public class HiLoBonusView : LegacyBonusView
{
	public SimplePlayingCard Card;
	public tk2dUIItem HiButton;
	public tk2dUIItem LoButton;
	public GameObject HiSelected;
	public GameObject LoSelected;
	public List<tk2dTextMesh> RewardTexts = new List<tk2dTextMesh>();
	public List<GameObject> RewardBackings = new List<GameObject>();
	public GameObject SuccessVFX;
	public GameObject FailVFX;
	public float DisplayTime = 1f;

	private bool m_hooked;
	private bool m_hiEnabled;
	private bool m_loEnabled;

	public event Action OnDisplayCompleted;
	public event Action<HiLoChoice> OnHiLoChoice;

	public void Init(List<double> rewards)
	{
		if (!m_hooked)
		{
			m_hooked = true;
			HiButton.OnClick += () => Choose(HiLoChoice.High);
			LoButton.OnClick += () => Choose(HiLoChoice.Low);
		}
		Reset();
		for (int i = 0; i < RewardTexts.Count; i++)
		{
			// Ladder texts past the end of rewards are cleared, and rewards past the last text are
			// not shown. For example, five texts and three rewards fill texts 0 to 2 and blank
			// texts 3 and 4.
			SetText(RewardTexts[i], i < rewards.Count ? Util.CreditFormat(rewards[i], false, false, Util.DecimalFormat.NoDecimals) : string.Empty);
		}
		UpdateRewards(0);
	}

	private void Choose(HiLoChoice choice)
	{
		// The stored flags set by SetButtonState decide whether a choice is reported, separately
		// from the buttons' enabled flags.
		if (!(choice == HiLoChoice.High ? m_hiEnabled : m_loEnabled))
		{
			return;
		}
		if (OnHiLoChoice != null)
		{
			OnHiLoChoice(choice);
		}
	}

	/// <summary>
	/// Turns up the card <paramref name="value"/> (2 to 14, ace high); OnDisplayCompleted follows when it has been shown.
	/// </summary>
	public void DisplayValue(int value, bool first, bool success)
	{
		if (Card != null)
		{
			// Only the value comes from the caller; the suit is random. The int overload of
			// Random.Range excludes its maximum, so the suit index is 0 to 3.
			Card.SetCard(value, (CardSuit)UnityEngine.Random.Range(0, 4));
			Card.FlipTo(true, () => { }, first, 0.7f);
		}
		// No success or fail effect plays with the first card.
		if (!first)
		{
			ShowVFX(success ? SuccessVFX : FailVFX);
		}
		UnityRunner.Instance.StartCoroutine(DisplayCompleted());
	}

	private IEnumerator DisplayCompleted()
	{
		yield return new WaitForSeconds(DisplayTime);
		if (OnDisplayCompleted != null)
		{
			OnDisplayCompleted();
		}
	}

	private void ShowVFX(GameObject prefab)
	{
		if (prefab != null && Card != null)
		{
			GameObject vfx = Util.InstantiateOnParent(prefab, Card.transform);
			Destroy(vfx, DisplayTime);
		}
	}

	public void SetButtonState(bool hiEnabled, bool loEnabled, bool hiSelected, bool loSelected)
	{
		m_hiEnabled = hiEnabled;
		m_loEnabled = loEnabled;
		HiButton.enabled = hiEnabled;
		LoButton.enabled = loEnabled;
		if (HiSelected != null)
		{
			HiSelected.SetActive(hiSelected);
		}
		if (LoSelected != null)
		{
			LoSelected.SetActive(loSelected);
		}
	}

	/// <summary>
	/// Lights the reward reached after <paramref name="step"/> right guesses.
	/// </summary>
	public void UpdateRewards(int step)
	{
		for (int i = 0; i < RewardBackings.Count; i++)
		{
			if (RewardBackings[i] != null)
			{
				RewardBackings[i].SetActive(i == step);
			}
		}
	}

	public void GameOver(double reward)
	{
		SetButtonState(false, false, false, false);
		ShowTotal(reward);
		Complete();
	}

	public override void Reset()
	{
		SetText(TotalWinText, string.Empty);
		// SetButtonState uses both buttons directly, so it is skipped when either one is missing.
		if (HiButton != null && LoButton != null)
		{
			SetButtonState(false, false, false, false);
		}
	}
}
