/*
 * Shows what a purchase granted, counting each amount up from its current value over 2.3 seconds.
 * SetData shows credits, or the configured resource when the package grants no credits, and
 * switches the matching icon and spray. It hides the VIP label when no VIP points were granted.
 * The Credits and VIP setters rewrite their labels on every set, so HOTween animating those
 * properties by name updates the text on each step.
 */
using System;
using Holoville.HOTween;
using UnityEngine;
using Engine;

public class PurchaseCelebrationDialog : MonoBehaviour {
	public tk2dUIItem CloseButton;

	public tk2dTextMesh CreditsText;
	private Tweener CreditTween;
	/// <summary>
	/// This is a running total that UpdateCredits adds to, and each tween heads for it; a grant of
	/// 500 after one of 1000 ends the count at 1500.
	/// </summary>
	private double targetCredits;

	private double credits;
	public double Credits {
		get { return credits; }
		set {
			credits = value;
			CreditsText.text = string.Format("+{0:n0}", credits);
		}
	}

	public tk2dTextMesh VIPText;
	private Tweener VIPTween;
	private double vipCredits;

	private double vip;
	public double VIP {
		get { return vip; }
		set {
			vip = value;
			VIPText.text = string.Format("+{0:n0} VIP", vip);
		}
	}

	public tk2dTextMesh ResourceNameText;

	public tk2dSprite CreditsIcon;

	public tk2dSprite ResourceIcon;

	public GameObject DooberSpray;

	// Use this for initialization
	void Start() {
		if (CloseButton != null) {
			CloseButton.OnClick += () => gameObject.SetActive(false);
		}

		CreditsText.text = string.Format("+{0:n0}", 0);
		VIPText.text = string.Format("+{0:n0} VIP", 0);
	}

	public void SetData(PurchasePackage package) {
		double grantValue = package.GetGrantValue("Credits");
		
		if (grantValue > 0d) {

			UpdateCredits(grantValue);
			if (CreditsIcon != null) {
				CreditsIcon.gameObject.SetActive(true);
			}
			if (ResourceIcon != null) {
				ResourceIcon.gameObject.SetActive(false);
			}

			if (DooberSpray != null) {
				DooberSpray.SetActive(true);
			}
		} else {
			// With no credits granted, the shown amount is the grant under the configured resource
			// name. If no config is found, no amount is set and both icons keep their state.
			ResourceConfig config = PlatformConstants.GetConfig<ResourceConfig>();
			if (config != null) {
				if (ResourceNameText != null) {
					ResourceNameText.text = config.ResourceName.ToUpper()+" ADDED:";
				}

				UpdateCredits(package.GetGrantValue(config.ResourceName));

				if (CreditsIcon != null) {
					CreditsIcon.gameObject.SetActive(false);
				}
				if (ResourceIcon != null) {
					ResourceIcon.gameObject.SetActive(true);
				}
			}

			if (DooberSpray != null) {
				DooberSpray.SetActive(false);
			}
		}
		
		if (package.GetGrantValue("VIPPoints") > 0d) {
			UpdateVIP(package.GetGrantValue("VIPPoints"));
		}
		else {
			VIPText.gameObject.SetActive(false);
		}
	}
	public void UpdateCredits(double amount) {
		targetCredits += amount;
		// The earlier tween is killed so two tweens never write Credits at once; the new one
		// starts from the value currently shown.
		if (CreditTween != null) {
			CreditTween.Kill();
			CreditTween = null;
		}
		CreditTween = HOTween.To(this, 2.3f, new TweenParms().Prop("Credits", new Holoville.HOTween.Plugins.Core.PlugDouble(targetCredits)));
	}

	public void UpdateVIP(double amount) {
		vipCredits += amount;
		if (VIPTween != null) {
			VIPTween.Kill();
			VIPTween = null;
		}
		VIPTween = HOTween.To(this, 2.3f, new TweenParms().Prop("VIP", new Holoville.HOTween.Plugins.Core.PlugDouble(vipCredits)));
	}
}
