using UnityEngine;

/// <summary>
/// A turning circle of a computer-style UI; on the focused object it also pulses.
/// </summary>
public class VFX_ComputerUICircle : MonoBehaviour
{
	public float DegreesPerSecond = 45f;
	public float FocusPulseScale = 0.1f;

	public bool IsFocusObject { get; set; }

	private Vector3 originalScale;

	private void Awake()
	{
		originalScale = transform.localScale;
	}

	private void Update()
	{
		transform.Rotate(new Vector3(0f, 0f, DegreesPerSecond * Time.deltaTime));

		if (IsFocusObject)
		{
			transform.localScale = originalScale * (1f + Mathf.PingPong(Time.time, FocusPulseScale));
		}
	}
}
