using System.Collections;

/// <summary>
/// Plays a machine transition (the spawned steps of a SimpleTransition, e.g. "EnterFreeSpin") and completes
/// when it has run; a missing transition completes at once.
/// </summary>
public class ShowTransitionOperation : MachineOperation
{
	public ShowTransitionOperation(SimpleTransition transition)
	{
		Transition = transition;
		Skippable = true;
		SkipBlock = true;
		AutoComplete = false;
	}

	private SimpleTransition Transition { get; set; }

	protected override IEnumerator Process()
	{
		if (Transition == null || Transition.Steps == null || Transition.Steps.Count == 0)
		{
			Complete();
			yield break;
		}

		Transition.gameObject.SetActive(true);
		Transition.OnComplete += OnTransitionComplete;
		Transition.Trigger();
	}

	public override bool Skip()
	{
		if (Transition != null && !IsDone)
		{
			Transition.Skip();
		}

		return false;
	}

	private void OnTransitionComplete()
	{
		Transition.OnComplete -= OnTransitionComplete;
		Transition.gameObject.SetActive(false);
		Complete();
	}
}
