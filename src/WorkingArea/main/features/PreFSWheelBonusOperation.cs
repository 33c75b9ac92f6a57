using System.Collections;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// The introduction of the pre-free-spin wheel bonus, before the selection spins: in quick mode the short
/// panel shows for a moment; otherwise the title and the two parts of the explanation slide in, one after
/// the other, and out again. The Skip button completes InfoAnimationSequence; the operation ends with it.
/// </summary>
public class PreFSWheelBonusOperation : MachineOperation
{
	private const float SlideSeconds = 0.3f;
	private const float ReadSeconds = 2f;
	private const float QuickSeconds = 1.5f;
	private const float OffScreenX = 60f;

	public PreFSWheelBonusOperation(PreFSWheelMachine machine, bool quickMode)
	{
		Machine = machine;
		QuickMode = quickMode;
		Skippable = true;
		InfoAnimationSequence = new Sequence();
	}

	public Sequence InfoAnimationSequence { get; private set; }

	private PreFSWheelMachine Machine { get; set; }
	private bool QuickMode { get; set; }

	protected override IEnumerator Process()
	{
		if (QuickMode)
		{
			Machine.InitOrDisableGUISection("QuickGUI", true);
			InfoAnimationSequence.AppendInterval(QuickSeconds);
		}
		else
		{
			Machine.InitOrDisableGUISection("StartGUI", true);
			if (Machine.StartTitle != null && Machine.StartPart1 != null && Machine.StartPart2 != null)
			{
				InfoAnimationSequence.Append(SlideTo(Machine.StartTitle, 0f));
				InfoAnimationSequence.Append(SlideTo(Machine.StartPart1, 0f));
				InfoAnimationSequence.AppendInterval(ReadSeconds);
				InfoAnimationSequence.Append(SlideTo(Machine.StartPart1, -OffScreenX));
				InfoAnimationSequence.Append(SlideTo(Machine.StartPart2, 0f));
				InfoAnimationSequence.AppendInterval(ReadSeconds);
			}

			InfoAnimationSequence.AppendCallback(() => Machine.InitOrDisableGUISection("StartGUI", false));
		}

		InfoAnimationSequence.Play();
		while (!InfoAnimationSequence.isComplete)
		{
			yield return null;
		}
	}

	protected override void OnSkipped()
	{
		base.OnSkipped();
		InfoAnimationSequence.Complete();
	}

	private static Tweener SlideTo(GameObject part, float x)
	{
		Vector3 position = part.transform.localPosition;
		return HOTween.To(part.transform, SlideSeconds, new TweenParms()
			.Prop("localPosition", new Vector3(x, position.y, position.z))
			.Ease(EaseType.EaseOutBack));
	}
}
