using UnityEngine;

/// <summary>
/// Base of the in-machine progress meters (IMP): progress is a count kept in the user resource
/// NamespacedResource, one per machine.
/// </summary>
public abstract class InMachineProgressMeter : MonoBehaviour
{
	public float StepAnimationTime = 0.5f;
	public float CompletionAnimationTime = 2f;

	protected string m_machineName;

	public string NamespacedResource
	{
		get { return m_machineName + "_InMachineProgress"; }
	}

	public virtual void Initialize(string machineName)
	{
		m_machineName = machineName;
	}

	public abstract void IncrementIndicator();

	public abstract void Complete();

	public abstract void Reset();
}
