/*
 * Shows a user's credit balance and animates it when the balance changes. ListenForChanges
 * attaches to one user's credit event at a time and shows the current balance. OnCreditsChanged
 * drops decreases in at once and rolls increases up with a linear HOTween on CreditValue, whose
 * setter rewrites the text on every step. PauseUpdates makes it ignore changes until ResumeUpdates
 * catches up with the difference.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using Holoville.HOTween.Core;
using Engine;

public class CreditView : MonoBehaviour {

	public tk2dTextMesh CreditText;
	protected Tweener CreditTween;

	private User TrackedUser {get; set;}
	private bool PauseUpdate {get; set;}
	private double credits;
	
	/// <summary>
	/// HOTween drives this property by its name string, so renaming it breaks the roll-up.
	/// </summary>
	public double CreditValue {
		get {
			return credits;
		}
		set {
			credits = value;
			this.CreditText.text = FormatCurrency(value);
		}
	}

	private string FormatCurrency(double amount) {
		// Groups thousands and drops decimals: 1234567.8 shows as "1,234,568".
		return string.Format("{0:#,###0}", amount);
	}

	public void ListenForChanges(User user) {
		// Detaching first keeps at most one subscription; a null user just leaves the view
		// detached.
		if(this.TrackedUser != null) {
			this.TrackedUser.OnCreditsChanged -= OnCreditsChanged;
			this.TrackedUser = null;
		}

		if(user == null) {
			return;
		}

		// If credit text has not been defined
		if(this.CreditText == null) {
			Debug.LogError("Credit TextMesh not setup in CreditView");
			return;
		}

		this.CreditValue = user.Credits;

		this.TrackedUser = user;
		this.TrackedUser.OnCreditsChanged += OnCreditsChanged;
	}

	public void PauseUpdates() {
		this.PauseUpdate = true;
	}

	public void ResumeUpdates() {
		this.PauseUpdate = false;

		// If the credit has change while paused
		if(this.TrackedUser.Credits != this.CreditValue) {
			OnCreditsChanged(this.CreditValue, this.TrackedUser.Credits);
		}
	}

	// Update the ui to reflect credit change
	private void OnCreditsChanged(double oldValue, double newValue) {
		if(this.PauseUpdate) {
			return;
		}

		// Kill current tween
		if(this.CreditTween != null) {
			this.CreditTween.Kill();
			this.CreditTween = null;
		}

		double delta = newValue - oldValue;
		const double MAX_PAYOUT_WIN_TIME = 10.0;

		if(newValue < oldValue) {
			// Instantly update
			this.CreditValue = newValue;
		} else {
			// Calc roll up length, capped at MAX_PAYOUT_WIN_TIME
			double rollupLength = 5.0 + (delta / 60000.0);
			// A delta of 120,000 gives 7 seconds; 600,000 would give 15 and is capped at 10.
			if(rollupLength > MAX_PAYOUT_WIN_TIME) {
				rollupLength = MAX_PAYOUT_WIN_TIME;
			}

			this.CreditTween = HOTween.To(this, (float)rollupLength, new TweenParms()
				.Prop("CreditValue", new PlugDouble(newValue))
				.Ease(EaseType.Linear)
				);
		}
	}

	private void OnDestroy() {
		if(this.TrackedUser != null) {
			this.TrackedUser.OnCreditsChanged -= OnCreditsChanged;
		}
	}
}
