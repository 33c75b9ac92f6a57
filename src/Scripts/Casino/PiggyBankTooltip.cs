using System;
using UnityEngine;
using Holoville.HOTween;

public class PiggyBankTooltip : MonoBehaviour {
	private const int ShowDurationSeconds = 3;

	///<summary>
	///Determine what has to be shown
	///</summary>
	private enum Showing {
		Nothing,
		Info,
	}
	private Showing ShowType { get; set; }
	///<summary>
	///Hide the tooltip at this moment
	///</summary>
	private DateTime HideAtTime { get; set; }


	///<summary>
	///The root object of the tooltip
	///</summary>
	public UnityEngine.Transform ScaleFrom;
	public GameObject RootTooltip;

	public tk2dTextMesh InfoText;


	private void Awake() {
		ShowType = Showing.Nothing;
	}

	///<summary>
	///Hides the tooltip immediately
	///</summary>
	public void Hide() {
		if (ShowType == Showing.Nothing) {
			return;
		}

		CloseAnimation(null);
	}

	///<summary>
	///Show the tooltip with the info text
	///</summary>
	public void ShowInfo() {
		ShowType = Showing.Info;

		OpenAnimation();
		gameObject.SetActive(true);

		HideAtTime = DateTime.Now + TimeSpan.FromSeconds(ShowDurationSeconds);
	}

	private void Update() {
		if (ShowType == Showing.Nothing) {
			return;
		}

		if (RootTooltip == null) {
			return;
		}
		if (DateTime.Now >= HideAtTime) {
			//Close the tooltip
			CloseAnimation(null);
		}
	}
	///<summary>
	///Open the RootTooltip and animate it
	///</summary>
	private void OpenAnimation() {
		RootTooltip.transform.localScale = new Vector3(0f, 0f, 1f);

		HOTween.To(RootTooltip.transform, 0.15f, new TweenParms()
			.Prop("localScale", new Vector3(1f, 1f, 1f))
		);
	}

	///<summary>
	///Close the RootTooltip and animate it
	///</summary>
	private void CloseAnimation(Action onComplete) {
		TweenParms tweenParms = new TweenParms()
			.Prop("localScale", new Vector3(0f, 0f, 1f));
		if (onComplete != null) {
			tweenParms.OnComplete(() => {
				onComplete();
			});
		}
		HOTween.To(RootTooltip.transform, 0.16f, tweenParms);
		ShowType = Showing.Nothing;
	}

}
