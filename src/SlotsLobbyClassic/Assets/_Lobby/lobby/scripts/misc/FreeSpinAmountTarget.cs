/*
 * Shows the user's free spin count, read once at Start if a "FreeSpin" resource exists, truncated
 * to a whole number and shown either bare or through FormattedMessage as a format string taking it
 * as {0}.
 */
using UnityEngine;
using System;
using Holoville.HOTween;

public class FreeSpinAmountTarget : MonoBehaviour {
	public tk2dTextMesh Text;
	public string FormattedMessage;

	// Use this for initialization
	void Start() {
		if (UserManager.Instance.User.Resources.ContainsKey("FreeSpin")) {
			SetAmount(UserManager.Instance.User.GetResource("FreeSpin").Count);
		}
	}

	public void SetAmount(double amount) {
		if(Text == null) {
			return;
		}

		if(string.IsNullOrEmpty(this.FormattedMessage)) {
			this.Text.text = ((int)amount).ToString();
		} else {
			this.Text.text = string.Format(this.FormattedMessage, (int)amount);
		}
	}
}
