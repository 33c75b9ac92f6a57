/*
 * Shows the player's final tournament place and counts the prize up from zero, then on close
 * refreshes the slot machine's credit display and fires the post-tournament ad hook before
 * closing.
 */
using UnityEngine;

using Holoville.HOTween;
using Holoville.HOTween.Core;

using Engine;

public class TournamentResultsDialog : DialogView
{
	public tk2dTextMesh RankValue;
	public tk2dTextMesh PrizeValue;

	public tk2dUIItem CloseButton;

	private float prizeRewardValue;
	
	void Start()
	{
		CloseButton.OnClick		+= OnClose;
		SlotsAudioManager.Instance.PlaySound("tournament_win", string.Empty);
	}

	void Update()
	{

	}

	public void Init(int place, double reward)
	{
		// place is zero-based, so 0 is shown as the ordinal of 1.
		RankValue.text = (place + 1).Ordinal();
		PrizeValue.text = "+0";

		// SpeedBased makes the second argument a speed, so rising from 0 at a speed equal to
		// reward takes about one second for any prize.
		HOTween.To(this, (float)reward, new TweenParms().Prop("PrizeRewardValue", (float)reward).SpeedBased());
	}

	public float PrizeRewardValue
	{
		get { return prizeRewardValue; }
		// Each tween step reformats and commits the text, driving the count-up.
		set
		{
			prizeRewardValue = value;
			PrizeValue.text = "+" + Util.CreditFormat(prizeRewardValue, false, false, Util.DecimalFormat.NoDecimals);
			PrizeValue.Commit();
		}
	}

	public void OnClose()
	{
		// Update the credits before closing the dialog
		UILogic logic = (UILogic)FindObjectOfType(typeof(UILogic));
		// Credits refresh only when a UILogic with an active slot machine UI is found.
		if(logic != null && logic.CurrentSlotMachineUI != null)
		{
			logic.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
		}
		AdManager.Instance.TriggerAdHook("PostTournament");

		Close();
	}
}
