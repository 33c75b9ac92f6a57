/*
 * Classic-style spin panel for a multi-machine game: it wires the max-bet and lobby buttons to the
 * UI and formats the bet, credit and win displays. The bet display shows the per-machine bet times
 * NumberOfMachines, and the win display counts up through a HOTween tween on the Win property.
 */
using UnityEngine;
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;

public class MultiMachineSpecificUI : BaseMachineSpecificUI
{
	// Assign these in the inspector.
	public MultiStateImageButton SpinImageButton;
	public tk2dUIItem BetMaxButton;
	public tk2dUIItem InfoButton;
	public tk2dUIItem LobbyButton;

	public int NumberOfMachines = 1;

	public override void Init()
	{
		base.Init();

		BetMaxButton.OnUp += UI.UIMaxBet;
		LobbyButton.OnUp += UI.GotoLobby;
	}

	public override string GetType()
	{
		return "Classic";
	}

	public override void UpdateBetText(double bet)
	{
		// Shows the total wager across machines: 100 per machine on 3 machines shows 300.
		string betFormatted = Util.CreditFormat(bet * NumberOfMachines, decimals: Util.DecimalFormat.NoDecimals);
		BetDisplay.text = betFormatted;
		BetDisplay.Commit();
	}

	public override void SetSpinButtonState(string state, string freeSpinText = "")
	{
		// All spin texts are hidden first. Free spin and autospin keep the screen awake, the
		// default state calls StartReenableSleep, and any other state leaves the image as it was.
		AutoSpinTextObject.SetActive(false);
		FreeSpinButtonText.gameObject.SetActive(false);
		SpinTextObject.SetActive(false);

		switch (state)
		{
			case SPIN_BUTTON_STATE_DEFAULT:
				StartReenableSleep();
				SpinImageButton.SetState((int)MultiMachineSpinState.Spin);
				break;
			case SPIN_BUTTON_STATE_FREESPIN:
				CancelReenableSleep();
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
				SpinImageButton.SetState((int)MultiMachineSpinState.FreeSpin);
				break;
			case SPIN_BUTTON_STATE_AUTOSPIN:
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
				SpinImageButton.SetState((int)MultiMachineSpinState.AutoSpin);
				break;
		}
	}

	public override void UpdateWin(double value, bool delta = false, bool instant = false)
	{
		// Kills any running count-up so that two tweens never drive Win at once. Decreases and
		// instant updates are applied directly.
		if (WinTween != null)
		{
			WinTween.Kill();
		}

		double newWinValue = 0.0f;
		if (!delta)
		{
			newWinValue = value;
		}
		else
		{
			newWinValue = Win + value;
		}

		double bet = UserManager.Instance.User.BetAmount;
		double betsWon = newWinValue / bet;

		// The tween is speed-based, so this value is credits per second: normally one bet per
		// second, but above 1.5 bets it rises so that counting up from zero takes 1.5 seconds.
		// With a bet of 100 and a win of 600, the speed is 400 per second.
		if (betsWon > 1.5)
		{
			bet = newWinValue / 1.5;
		}

		if (newWinValue < Win || instant)
		{
			Win = newWinValue;
		}
		else
		{
			WinTween = new Sequence();
			WinTween.Append(HOTween.To(this, (float)bet, new TweenParms().Prop("Win", new PlugDouble(newWinValue)).SpeedBased()));
			WinTween.Play();
		}
	}

	public override void UpdateBetButton(bool canIncrease, bool canDecrease)
	{
	}

	public override void UpdateCreditText(double credits)
	{
		CreditDisplay.text = Util.CreditFormat(credits, decimals: Util.DecimalFormat.NoDecimals);
	}

	public override void UpdateWinText(double win)
	{
		WinDisplay.text = Util.CreditFormat(win, decimals: Util.DecimalFormat.NoDecimals);
		WinDisplay.Commit();
	}
}
