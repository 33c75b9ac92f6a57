using System.Collections;
using UnityEngine;
using Holoville.HOTween;

public class AdventureIMP : InMachineProgressMeter
{
	#region Inspector variables
	public Vector3 StartPoisition;
	public Vector3 StepVector;
	public GameObject Indicator;
	public GameObject Goal;
	public ParticleSystem IndicatorMoveVFX;
	#endregion

	protected int m_count;  // Count of progress indicators

	/// <summary>
	/// Initialize the object.
	/// </summary>
	/// <param name="machineName"> The name of the machine with IMP. </param>
	public override void Initialize(string machineName)
	{
		base.Initialize(machineName);

		IndicatorMoveVFX.Stop();

		m_count = (int)(UserManager.Instance.User.GetResource(NamespacedResource).Count);

		if (m_count > 0)
		{
			// Put the indicator at the position of the last obtained progress
			HOTween.To(Indicator.transform, StepAnimationTime, "localPosition", StartPoisition + m_count * StepVector);
		}
	}

	/// <summary>
	/// Increment the IMP indicator by one. Will trigger new indicator animation.
	/// </summary>
	public override void IncrementIndicator()
	{
		m_count++;

		MoveIndicator();
	}

	/// <summary>
	/// Move IMP indicator to its current position.
	/// </summary>
	protected virtual void MoveIndicator()
	{
		IndicatorMoveVFX.Play();
		SlotsAudioManager.Instance.PlaySound("InMachineProgress", m_machineName, 1f, 0f);
		HOTween.Kill(Indicator.transform);

		Sequence moveSequence = new Sequence(new SequenceParms().OnComplete(delegate {
			IndicatorMoveVFX.Stop();
		}));

		moveSequence.Append(HOTween.To(Indicator.transform, StepAnimationTime, "localPosition", StartPoisition + m_count * StepVector));
		moveSequence.Play();
	}

	/// <summary>
	/// Start the IMP completion animation.
	/// </summary>
	public override void Complete()
	{
		StartCoroutine(CompletionAnimation());
	}

	/// <summary>
	/// Animation to indicate that the IMP was successfully completed.
	/// </summary>
	protected virtual IEnumerator CompletionAnimation()
	{
		Tweener tweenerLoop = HOTween.To(Goal.transform, 1.0f, 
			new TweenParms().Prop("localScale", new Vector3(1.2f, 1.2f, 1.2f))
			.Loops(-1));
		tweenerLoop.loopType = LoopType.Yoyo;
		
		yield return new WaitForSeconds(CompletionAnimationTime);
		
		HOTween.Kill(Goal.transform);
		yield return null;
	}

	/// <summary>
	/// Reset the meter's progress.
	/// </summary>
	public override void Reset()
	{
		// Move the indicator to the start position
		HOTween.To(Indicator.transform, StepAnimationTime * m_count, "localPosition", StartPoisition);

		m_count = 0;
	}
}
