/*
 * Adds an hourly bonus collect button to the buy page. The button is shown only while UILogic
 * reports the bonus can be collected. Pressing it collects the bonus, saves the user, records the
 * inflow, recreates the daily bonus incentives, notifies challenges and shows the amount won.
 * Visibility is rechecked after every press.
 */
using Engine;

/// <summary>
/// The deluxe buy page, which also holds the hourly bonus: its collect button pays the bonus when it is due.
/// </summary>
public class VIPDeluxePurchaseDialog : VIPPurchaseDialog
{
	public tk2dUIItem CollectBonusButton;
	public tk2dTextMesh CollectBonusText;

	private void Start()
	{
		if (CollectBonusButton != null)
		{
			CollectBonusButton.OnClick += CollectBonusButton_OnClick;
		}
		UpdateCollectBonusButton();
	}

	public void CollectBonusButton_OnClick()
	{
		UILogic ui = FindObjectOfType<UILogic>();
		// Rechecked on click because the bonus may have stopped being collectable while the page
		// was open. In that case the button is only hidden.
		if (ui == null || !ui.CanCollectDailyBonus())
		{
			UpdateCollectBonusButton();
			return;
		}

		Resource win = UserManager.Instance.User.CollectBonus();
		// Saved right after collecting, before any stats, incentives or effects run.
		UserManager.Instance.Save(true);
		// A null result skips the reporting and effects, but the save above has already happened.
		if (win != null)
		{
			StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "dailyBonus", win.Count);
			IncentiveManager.Instance.FlushAndCreateDailyBonusIncentive();
			ChallengeManager.Instance.OnCollectHourly();

			if (CollectBonusText != null)
			{
				CollectBonusText.text = "+" + Util.CreditFormat(win.Count, false, false, Util.DecimalFormat.NoDecimals);
				CollectBonusText.Commit();
			}

			LobbyBaseBehaviour lobby = FindObjectOfType<LobbyBaseBehaviour>();
			if (lobby != null)
			{
				lobby.EmitCoinDoobers();
			}
		}
		UpdateCollectBonusButton();
	}

	private void UpdateCollectBonusButton()
	{
		UILogic ui = FindObjectOfType<UILogic>();
		if (CollectBonusButton != null)
		{
			CollectBonusButton.gameObject.SetActive(ui != null && ui.CanCollectDailyBonus());
		}
	}
}
