using System;
using System.Collections.Generic;
using UnityEngine;

public class TabEventArgs : EventArgs
{
	public TabEventArgs(Tab tab)
	{
		Tab = tab;
	}

	public Tab Tab { get; private set; }
}

/// <summary>
/// A group of tabs of which one is selected at a time; clicking a tab selects it and raises TabClick.
/// </summary>
public class TabSet : MonoBehaviour
{
	public List<Tab> Tabs;

	public event EventHandler<TabEventArgs> TabClick;

	private void Start()
	{
		foreach (Tab tab in Tabs)
		{
			Tab clicked = tab;
			clicked.Button.OnClick += () => OnTabClicked(clicked);
		}
	}

	/// <summary>
	/// Selects the tab and deselects the others.
	/// </summary>
	public void EnableTab(Tab tab)
	{
		foreach (Tab other in Tabs)
		{
			other.SetSelected(other == tab);
		}
	}

	private void OnTabClicked(Tab tab)
	{
		EnableTab(tab);
		if (TabClick != null)
		{
			TabClick(this, new TabEventArgs(tab));
		}
	}
}
