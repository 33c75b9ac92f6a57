using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A target of the timed pick bonus: once activated it travels along its waypoints and is gone at the last one,
/// unless the player picks it on the way.
/// </summary>
public class TimedPickableItem : MonoBehaviour
{
	public tk2dUIItem ClickableElement;
	public GameObject RewardVFXPrefab;
	public float RewardDisplayTime = 1f;

	private List<Transform> m_waypoints;
	private float m_speed;
	private int m_nextWaypoint;
	private bool m_moving;

	public void Init(List<Transform> waypoints, float speed)
	{
		m_waypoints = waypoints;
		m_speed = speed;
		m_nextWaypoint = 0;
		m_moving = false;
		gameObject.SetActive(false);
	}

	public void Activate()
	{
		gameObject.SetActive(true);
		m_moving = true;
	}

	/// <summary>
	/// The item was picked: it stops, shows the multiplier it paid and disappears.
	/// </summary>
	public void ShowRewardVFX(double multiplier)
	{
		m_moving = false;
		if (ClickableElement != null)
		{
			ClickableElement.enabled = false;
		}
		if (RewardVFXPrefab != null)
		{
			GameObject vfx = Util.InstantiateOnParent(RewardVFXPrefab, transform.parent);
			vfx.transform.localPosition = transform.localPosition;
			tk2dTextMesh text = vfx.GetComponentInChildren<tk2dTextMesh>();
			if (text != null)
			{
				text.text = "x" + multiplier.ToString("0.##");
				text.Commit();
			}
			Destroy(vfx, RewardDisplayTime);
		}
		Destroy(gameObject, RewardDisplayTime);
	}

	private void Update()
	{
		if (!m_moving || m_waypoints == null)
		{
			return;
		}
		if (m_nextWaypoint >= m_waypoints.Count)
		{
			m_moving = false;
			Destroy(gameObject);
			return;
		}

		Vector3 target = m_waypoints[m_nextWaypoint].localPosition;
		Vector3 toTarget = target - transform.localPosition;
		float step = m_speed * Time.deltaTime;
		if (toTarget.magnitude <= step)
		{
			transform.localPosition = target;
			m_nextWaypoint++;
		}
		else
		{
			transform.localPosition += toTarget.normalized * step;
		}
	}
}
