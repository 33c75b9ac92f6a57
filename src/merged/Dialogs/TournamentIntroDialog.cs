/*
 * An intro dialog whose single button closes the dialog and then calls the callback stored by
 * Init, if one was set.
 */
using UnityEngine;
using Engine;
using System;

public class TournamentIntroDialog : DialogView
{
	public tk2dTextMesh HeaderText;
	public tk2dTextMesh BodyText;
	public tk2dUIItem ActionButton;
	
	public System.Action OnAction;
	
	// Use this for initialization
	void Start () 
	{
		ActionButton.OnClick += ActionButton_Click;
	}
	
	public void Init(System.Action onAction)
	{
		OnAction = onAction;
	}
	
	private void ActionButton_Click()
	{
		Close();
		
		if(OnAction != null)
		    OnAction();
	}
}
