using UnityEngine;

// Decides where ads may show: the game calls TriggerAdHook at its ad moments. This build has no ad
// network configured, so a hook is recorded and logged and no ad is shown.
public class AdManager
{
	private static AdManager instance;

	public static AdManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new AdManager();
			}

			return instance;
		}
	}

	/// <summary>Set when a bonus ends so the next machine idle may show the post-bonus ad.</summary>
	public bool WaitingForPostBonusAd { get; set; }

	public void TriggerAdHook(string hook, bool immediate = false)
	{
		Debug.Log("Ad hook: " + hook + (immediate ? " (immediate)" : string.Empty) + ": no ad network");
	}
}
