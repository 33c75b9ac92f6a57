using System;
using UnityEngine;

/// <summary>
/// A touchable area that reports where it was touched, in its own local coordinates.
/// </summary>
public class TouchField : MonoBehaviour
{
	public event Action<Vector3> OnTouch;

	private void Start()
	{
		tk2dUIItem item = GetComponent<tk2dUIItem>();
		if (item != null)
		{
			item.OnDown += Item_OnDown;
		}
	}

	private void Item_OnDown()
	{
		if (OnTouch == null)
		{
			return;
		}
		Camera camera = tk2dUIManager.Instance != null && tk2dUIManager.Instance.UICamera != null ? tk2dUIManager.Instance.UICamera : Camera.main;
		Vector3 world = camera != null ? camera.ScreenToWorldPoint(Input.mousePosition) : Input.mousePosition;
		Vector3 local = transform.InverseTransformPoint(world);
		local.z = 0f;
		OnTouch(local);
	}
}
