using System;
using UnityEngine;

/// <summary>
/// Shows the time left until an end time (UTC) as h:mm:ss or mm:ss, counting down on the game's clock (Time.time).
/// </summary>
public class CountdownTimer : MonoBehaviour
{
	public tk2dTextMesh Text;

	private TimeSpan Duration { get; set; }

	private float SetTime { get; set; }

	public void SetEnd(DateTime endTime)
	{
		Duration = endTime - DateTime.UtcNow;
		SetTime = Time.time;
	}

	public TimeSpan GetTimeRemaining()
	{
		TimeSpan remaining = Duration - TimeSpan.FromSeconds(Time.time - SetTime);
		return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
	}

	/// <summary>
	/// Refreshes the text; true once the time is up.
	/// </summary>
	public bool UpdateTimer()
	{
		TimeSpan remaining = GetTimeRemaining();
		if (Text != null)
		{
			Text.text = remaining.TotalHours >= 1
				? string.Format("{0}:{1:00}:{2:00}", (int)remaining.TotalHours, remaining.Minutes, remaining.Seconds)
				: string.Format("{0:00}:{1:00}", remaining.Minutes, remaining.Seconds);
			Text.Commit();
		}

		return remaining == TimeSpan.Zero;
	}
}
