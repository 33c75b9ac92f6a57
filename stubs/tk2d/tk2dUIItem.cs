// Stand-in for 2D Toolkit (tk2d): a pressable UI item. There is no touch input headless: the host (or a
// test) presses it with SimulateClick, which raises the events in Unity's order. As Unity's touch (a ray
// onto the collider), a press does nothing on an item whose collider is disabled.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour, IScreenText
{
	public event Action OnDown;
	public event Action OnUp;
	public event Action OnClick;
	public event Action OnRelease;
	public event Action<tk2dUIItem> OnDownUIItem;
	public event Action<tk2dUIItem> OnUpUIItem;
	public event Action<tk2dUIItem> OnClickUIItem;
	public event Action<tk2dUIItem> OnReleaseUIItem;

	// What the inspector wires: a press also sends this message to the target object. (Properties, so that
	// placeholder wiring leaves them empty.)
	public GameObject sendMessageTarget { get; set; }
	public string SendMessageOnClickMethodName { get; set; }

	public string ScreenText
	{
		get { return "[button]"; }
	}

	public void ClearEvents()
	{
		OnDown = null;
		OnUp = null;
		OnClick = null;
		OnRelease = null;
		OnDownUIItem = null;
		OnUpUIItem = null;
		OnClickUIItem = null;
		OnReleaseUIItem = null;
	}

	public void SimulateClick()
	{
		if (!Pressable)
		{
			return;
		}
		Raise(OnDown, OnDownUIItem);
		Raise(OnUp, OnUpUIItem);
		Raise(OnClick, OnClickUIItem);
		if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnClickMethodName))
		{
			sendMessageTarget.SendMessage(SendMessageOnClickMethodName, SendMessageOptions.RequireReceiver);
		}
		Raise(OnRelease, OnReleaseUIItem);
	}

	// A press held down (its OnDown events), released later by SimulateRelease: a release over the item, no click.
	public void SimulatePress()
	{
		if (!Pressable)
		{
			return;
		}
		Raise(OnDown, OnDownUIItem);
	}

	public void SimulateRelease()
	{
		Raise(OnUp, OnUpUIItem);
		Raise(OnRelease, OnReleaseUIItem);
	}

	bool Pressable
	{
		get { return isActiveAndEnabled && GetComponent<Collider>()?.enabled != false; }
	}

	void Raise(Action handler, Action<tk2dUIItem> itemHandler)
	{
		if (handler != null)
		{
			handler();
		}
		if (itemHandler != null)
		{
			itemHandler(this);
		}
	}
}
