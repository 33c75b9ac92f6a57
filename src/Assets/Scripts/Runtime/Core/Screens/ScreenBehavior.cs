using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// One screen of a legacy machine (main slot, free spin slot, bonus, progressive).
/// Each screen owns the state machine that plays it.
/// </summary>
public class ScreenBehavior : MonoBehaviour
{
	/// <summary>
	/// The message the machine background (BGManager) receives when this screen shows: Normal, FreeSpin, Bonus, Progressive...
	/// </summary>
	public string ScreenType = "Normal";

	public float ShakeAmount = 6f;
	public int ShakeCount = 6;
	public float ShakeStepTime = 0.04f;

	private ScreenStateMachine m_stateMachine;
	private Sequence m_shake;
	private Vector3 m_shakeOrigin;

	public ScreenStateMachine GetStateMachine()
	{
		if (m_stateMachine == null)
		{
			m_stateMachine = CreateStateMachine();
		}
		return m_stateMachine;
	}

	/// <summary>
	/// A screen without play logic of its own has no state machine.
	/// </summary>
	protected virtual ScreenStateMachine CreateStateMachine()
	{
		return null;
	}

	/// <summary>
	/// A machine config TextAsset: from the machine's downloaded bundle, else from Resources.
	/// </summary>
	protected static TextAsset LoadConfigAsset(string configName)
	{
		TextAsset asset = null;
		if (SlotLoader.LatestLoader != null && SlotLoader.LatestLoader.Bundle != null)
		{
			asset = SlotLoader.LatestLoader.Bundle.LoadAsset(configName) as TextAsset;
		}
		if (asset == null)
		{
			asset = Resources.Load<TextAsset>(configName);
		}
		return asset;
	}

	public void Shake()
	{
		if (m_shake != null && !m_shake.isComplete)
		{
			m_shake.Kill();
			transform.localPosition = m_shakeOrigin;
		}

		m_shakeOrigin = transform.localPosition;
		m_shake = new Sequence(new SequenceParms());
		for (int i = 0; i < ShakeCount; i++)
		{
			Vector3 offset = new Vector3(Random.Range(-ShakeAmount, ShakeAmount), Random.Range(-ShakeAmount, ShakeAmount), 0f);
			m_shake.Append(HOTween.To(transform, ShakeStepTime, new TweenParms().Prop("localPosition", m_shakeOrigin + offset)));
		}
		m_shake.Append(HOTween.To(transform, ShakeStepTime, new TweenParms().Prop("localPosition", m_shakeOrigin)));
		m_shake.Play();
	}
}
