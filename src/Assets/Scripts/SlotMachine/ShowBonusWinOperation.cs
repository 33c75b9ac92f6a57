/*
 * Plays a bonus-win animation when the credit amount divided by the spin's bet reaches the
 * machine's big-win threshold. The constructor picks whether to show it and for how long. Process
 * either gives the prefab to the swappable steps of an "EnterBigWin" transition and completes when
 * that transition ends, or spawns the prefab directly and waits out the duration. Skip cuts the
 * time left to one second, and cleanup destroys any spawned instance.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class ShowBonusWinOperation : MachineViewOperation
{
	private SimpleTransition TransitionToUse;
	private readonly SimpleMachineRoot.WinAnimation AnimationToUse;

	public ShowBonusWinOperation(SimpleMachineView view, double creditAmount)
		: base(view)
	{
		Skippable = false;
		SkipBlock = true;
		AutoComplete = false;
		if (View.Machine.Config != null && View.LastSpinResult.Spin != null)
		{
			double betAmount = View.LastSpinResult.Spin.BetAmount;
			if (betAmount > 0.0)
			{
				// Example: 500 credits on a bet of 25 gives a ratio of 20, which is then checked
				// against the threshold. With no positive bet, the ratio stays 0.
				WinRatio = creditAmount / betAmount;
				CreditRollupDuration = BaseMachineSpecificUI.GetRollupSecondsForMultiplier(WinRatio, view.Machine.Config);
			}
			if (WinRatio >= View.Machine.Config.BigWinThreshold)
			{
				ShouldShow = true;
				AnimationToUse = View.Root.BonusWinAnimation;
				if (AnimationToUse != null)
				{
					// With a rollup, the animation lasts one second longer than it (a rollup of 4
					// gives 5). Without one, it uses the animation's own duration.
					AnimationDuration = ((!(CreditRollupDuration <= 0f)) ? (CreditRollupDuration + 1f) : AnimationToUse.Duration);
				}
			}
		}
	}

	public bool ShouldShow { get; private set; }

	private double WinRatio { get; set; }

	private GameObject AnimationInstance { get; set; }

	private bool IsSkipped { get; set; }

	public float AnimationDuration { get; private set; }

	private System.DateTime EndAnimationTime { get; set; }

	private float CreditRollupDuration { get; set; }

	protected override IEnumerator Process()
	{
		if (!ShouldShow)
		{
			Complete();
			yield break;
		}
		if (AnimationToUse == null)
		{
			Complete();
			yield break;
		}
		TransitionToUse = View.Root.FindTransition("EnterBigWin");
		if (TransitionToUse != null)
		{
			// Each swappable step is rewritten to spawn the bonus prefab under the view for the
			// computed duration. It records the spawned instance so Skip and cleanup can reach it.
			foreach (SimpleTransition.TransitionStep swappableStep in TransitionToUse.Steps.Where((SimpleTransition.TransitionStep s) => s.Swappable))
			{
				swappableStep.PrefabToSpawn = new GameObject[1] { AnimationToUse.Prefab };
				swappableStep.Parent = View.transform;
				swappableStep.DurationSeconds = AnimationDuration;
				swappableStep.OnExecute += delegate(SimpleTransition.TransitionStepOperation t)
				{
					if (t.SpawnedInstance != null)
					{
						AnimationInstance = t.SpawnedInstance;
					}
				};
			}
			SimpleTransition transitionToUse = TransitionToUse;
			// The transition drives completion, so the coroutine ends without calling Complete.
			transitionToUse.OnComplete = (System.Action)System.Delegate.Combine(transitionToUse.OnComplete, new System.Action(OnTransitionComplete));
			TransitionToUse.Trigger();
			yield break;
		}
		AnimationInstance = Util.InstantiateOnParent(AnimationToUse.Prefab, View.transform);
		if (AnimationDuration > 0f)
		{
			EndAnimationTime = System.DateTime.Now + System.TimeSpan.FromSeconds(AnimationDuration);
			// Checks wall-clock time each frame, so Skip can pull EndAnimationTime earlier during
			// the wait.
			while (System.DateTime.Now < EndAnimationTime)
			{
				yield return null;
			}
		}
		Complete();
	}

	public override bool Skip()
	{
		// Runs only once, and only after an instance has been spawned.
		if (!IsSkipped && AnimationInstance != null)
		{
			IsSkipped = true;
			System.TimeSpan t = System.TimeSpan.FromSeconds(1.0);
			EndAnimationTime = System.DateTime.Now + t;
			if (TransitionToUse != null)
			{
				// The transition's own Skip is delayed by one second, so the animation stays on
				// screen briefly.
				UnityRunner.Instance.StartCoroutine(DelayedSkip(1f));
			}
		}
		return false;
	}

	private IEnumerator DelayedSkip(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		if (TransitionToUse != null)
		{
			TransitionToUse.Skip();
		}
	}

	protected override void OnSkippedOrCompleted()
	{
		TransitionToUse = null;
		if (AnimationInstance != null)
		{
			Object.Destroy(AnimationInstance);
			AnimationInstance = null;
		}
	}

	private void OnTransitionComplete()
	{
		if (TransitionToUse != null)
		{
			SimpleTransition transitionToUse = TransitionToUse;
			// The transition is shared through Root, so removing the handler stops a later trigger
			// from completing this operation again.
			transitionToUse.OnComplete = (System.Action)System.Delegate.Remove(transitionToUse.OnComplete, new System.Action(OnTransitionComplete));
		}
		Complete();
	}
}
