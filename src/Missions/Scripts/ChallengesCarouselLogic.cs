/*
 * Opens the timed-challenge dialog for the active challenge when the carousel button is clicked,
 * choosing the layout by the "ChallengesV2UI" experiment.
 */
using UnityEngine;

public class ChallengesCarouselLogic : MonoBehaviour {
    public tk2dUIItem Button;

	void Start () 
    {
        Button.OnClick += () => 
            {
                UILogic logic = GameObject.FindObjectOfType<UILogic>();
                // Nothing opens without an active challenge or a UILogic in the scene.
                if (ChallengeManager.Instance.ActiveChallenge != null && logic != null)
                {
                    // A value of 1 queues the V2 dialog; any other value queues the original one,
                    // which also takes an extra true argument.
                    if (UserManager.Instance.GetExperiment("ChallengesV2UI") == 1)
                    {
                        TimedChallengeDialogV2 dialog = logic.DialogManager.CreateAndQueueDialog<TimedChallengeDialogV2>("TimedChallengeDialogV2", false);
                        dialog.Init(ChallengeManager.Instance.ActiveChallenge, "lobby");
                    }
                    else
                    {
                        TimedChallengeDialog dialog = logic.DialogManager.CreateAndQueueDialog<TimedChallengeDialog>("TimedChallengeDialog", false);
                        dialog.Init(ChallengeManager.Instance.ActiveChallenge, "lobby", true);
                    }
                }
            };
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
