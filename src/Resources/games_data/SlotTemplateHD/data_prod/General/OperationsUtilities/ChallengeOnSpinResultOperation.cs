/*
 * Reports a finished spin to the challenge manager, then picks which challenge dialogs to open.
 * When the DailyChallenges experiment is 1 and the user's daily set is not done, it opens a
 * completion dialog for each completed, unredeemed repeatable challenge. It also opens one summary
 * dialog once enough challenges are both completed and redeemed. It then completes at once.
 * Otherwise it shows the active challenge's completion or first-seen dialog and stays pending
 * until OnChallengeDialogClosed calls Complete.
 */
using Engine;
using Engine.Util;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChallengeOnSpinResultOperation : MachineViewOperation
{
	private Spin Spin;
	private User User;
	private DialogView ChallengeDialog;
    private SimpleMachineView View;

	public ChallengeOnSpinResultOperation(SimpleMachineView view, Spin spin,User user) : base(view)
    {
        Skippable = false;
        // With AutoComplete off, Execute leaves the operation unfinished when Process ends, so a
        // dialog branch holds the graph until the close handler runs.
        AutoComplete = false;
        View = view;
		Spin = spin;
		User = user;
    }

    protected override IEnumerator Process()
    {
		ChallengeManager.Instance.OnSpinResult(Spin, Config, View.Root.UI);
		var challenge = ChallengeManager.Instance.ActiveChallenge;

		if (UserManager.Instance.GetExperiment("DailyChallenges") == 1)
		{
			if(!ChallengeManager.Instance.IsDailyChallengesCompleted(User))
			{
				var challengesCompleted = 0;
				var challengesRedeemed = 0;
				var challenges = ChallengeManager.Instance.GetChallenges();
				
				foreach(var ch in challenges)
				{
					var data = ChallengeManager.Instance.FetchOrCreateUserData(User, ch);
					// Only completed, repeatable challenges count, and redeemed can never exceed
					// completed. For example, with a required number of 3, three completed
					// challenges with one unredeemed give counts 3 and 2, so only that one's
					// dialog opens.
					if(data.Completed && ch.Repeatable)
					{
						challengesCompleted++;
						if(data.Redeemed)
						{
							challengesRedeemed++;
						}
						else
						{
							ChallengeManager.Instance.InitChallengeDialog(View.Root.UI, ch,  "completion", OnChallengeDialogClosed, true);
						}
					}
				}

				if((challengesCompleted >= GameConfig.Instance.ManagedGameConfig.DailyChallengeRequiredNum) && (challengesRedeemed >= GameConfig.Instance.ManagedGameConfig.DailyChallengeRequiredNum))
				{
					ChallengeManager.Instance.InitChallengeDialog(View.Root.UI, null, "completion", OnChallengeDialogClosed, false);
				}
			}

			Complete();
		}
		else 
		{ 
			if(challenge != null)
			{
				if(ChallengeManager.Instance.IsCompleted(challenge))
				{
					ChallengeManager.Instance.InitChallengeDialog(View.Root.UI, challenge, "completion", OnChallengeDialogClosed, false);
				}
				else if(!User.HasFlag("ChallengeDialogSeen_" + challenge.Key))
				{
					ChallengeManager.Instance.InitChallengeDialog(View.Root.UI, challenge,  View.Root.GetMachineName(), OnChallengeDialogClosed, false);
				}
				else
				{
					Complete();
					yield break;
				}
			}
			else
			{
				Complete();
				yield break;
			}
		}
    }

	protected void OnChallengeDialogClosed()
	{
		Complete();
		// Calling Complete here does nothing if the operation already completed, because Complete
		// returns once IsDone is set.
		ChallengeManager.Instance.CurrentChallengeDialog.OnDialogClosed -= OnChallengeDialogClosed;

		if(UserManager.Instance.GetExperiment("DailyChallenges") == 0)
		{
			if (View != null && View.Root != null && View.Root.UI != null && View.Root.UI.CurrentSlotMachineUI != null)
			{
				View.Root.UI.CurrentSlotMachineUI.UpdateChallengeUI();
			}
		}
	}
}
