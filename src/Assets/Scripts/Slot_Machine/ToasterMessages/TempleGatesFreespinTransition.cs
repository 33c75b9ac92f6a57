/*
 * Runs a one-time pick among a set of option buttons. Start wires each button's click once, and
 * Init resets the buttons and stores the dialog data, so Init must run before any click. The first
 * click dims every button, highlights the chosen one, shows its hidden child and the picked value,
 * and plays a coin sound. Three seconds later it reports completion through the data, and later
 * clicks are ignored until Init runs again.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;
using System.Collections.Generic;
using RTTournaments;

public class TempleGatesFreespinTransition : MonoBehaviour {
	public tk2dUIItem[] OptionButtons;
	private List<GameObject> TempAssets;
	private bool done;
	private PickRewardTransitionDialog Data;
	
	// Use this for initialization
	void Start () {
		foreach (tk2dUIItem button in OptionButtons) {
			// Copied to a local so each lambda captures its own button instead of the shared loop
			// variable.
			tk2dUIItem curButton = button;
			button.OnClick += () => Clicked (curButton);
		}
	}
	
	public void Init (PickRewardTransitionDialog data) {
		Data = data;
		done = false;
		TempAssets = new List<GameObject>();
		foreach (tk2dUIItem button in OptionButtons) {
			button.GetComponentInChildren<tk2dSprite>().color = new Color(1,1,1,1);
			button.transform.GetChild(0).gameObject.SetActive(false);
		}

	}
	
	void Clicked (tk2dUIItem button) {
		if (!done) {
			foreach (tk2dUIItem button2 in OptionButtons) {
				button2.GetComponentInChildren<tk2dSprite>().color = new Color(.5f,.5f,.5f,.5f);
			}
			button.GetComponentInChildren<tk2dSprite>().color = new Color(1,1,1,1);
			button.transform.GetChild(0).gameObject.SetActive(true);
			button.GetComponentInChildren<tk2dTextMesh>().text = Data.PickedValue;
			button.GetComponentInChildren<tk2dTextMesh>().Commit();
			SlotsAudioManager.Instance.PlaySound("GetCoin", SlotLoader.LatestMachine, 1f, 0f);
			// Invoke calls RaiseComplete by name after three seconds.
			Invoke("RaiseComplete", 3f);
			done = true;
		}
	}
	
	void RaiseComplete () {
		Data.RaiseComplete();
	}
}
