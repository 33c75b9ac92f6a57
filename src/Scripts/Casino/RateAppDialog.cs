/*
 * Star rating dialog whose buttons report a 1-based star index through OnStar; its close button
 * logs a cancel event and raises OnClose before closing.
 */
using System;
using UnityEngine;

public class RateAppDialog : DialogView {

	public tk2dUIItem[] StarButton;
	public tk2dUIItem CloseButton;
	public tk2dTextMesh TextContent;

	public event Action OnClose;
	public event Action<int> OnStar;

	private void Start() {
		CloseButton.OnClick += CloseButton_OnClick;
		for (var i = 0; i < StarButton.Length; i++) {
			tk2dUIItem item = StarButton[i];
			var index = i+1;

			// A star click does nothing unless OnStar has a subscriber; index is a fresh copy on
			// each loop pass, so every lambda keeps its own rating.
			item.OnClick += () => {
				if (OnStar != null) {
					Close();
					OnStar(index);
				}
			};
		}

		TextContent.text = GameStrings.RateAppDialogText;
		TextContent.Commit();
	}

	private void CloseButton_OnClick() {
		StatsManager.Instance.LogEvent("rateDialogCancel", StatsManager.Instance.BuildPlayerStateStats());
		if (OnClose != null) {
			OnClose();
		}
		Close();
	}
}
