/*
 * Animates a number shown in a text mesh. Tween sets the format and shows the start value, then
 * starts a linear HOTween on Value. Value's setter formats each step with Util.CreditFormat,
 * without decimals, into that format string.
 */
using UnityEngine;
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using Holoville.HOTween.Core;

public class NumberTweenScript : MonoBehaviour {

	private double internalValue;
	public tk2dTextMesh TextMesh {get; set;}

	public double Value {
		get {
			return this.internalValue;
		}
		set {
			internalValue = value;
			// Before the first Tween call no format is set, so assignments only store the value.
			if(this.TextMesh != null && this.TextFormat != null) {
				this.TextMesh.text = string.Format(this.TextFormat, Util.CreditFormat(internalValue, false, false, Util.DecimalFormat.NoDecimals));
			}
		}
	}

	private string TextFormat {get; set;}

	// Use this for initialization
	void Start () {
		this.Init();
	}

	private void Init() {

		// If ObjectRefs are set, don't fetch
		if(this.TextMesh != null) {
			return;
		}

		// Grab references
		this.TextMesh = this.GetComponent<tk2dTextMesh>();

		// Without a text mesh on the same object, the component disables itself.
		if(this.TextMesh == null) {
			this.enabled = false;
		} else if(!this.enabled) {
			this.enabled = true;
		}
	}

	public Tweener Tween(double from, double to, float duration, string format = null, float delay = 0, TweenDelegate.TweenCallback callback = null) {

		this.Init();

		if(format == null) {
			format = (string)"{0}";
		}

		this.TextFormat = format;

		TweenParms parms = new TweenParms().Prop("Value", new PlugDouble(to))
		.Ease(EaseType.Linear);

		// Set optional params
		if(delay != 0) {
			parms.Delay(delay);
		}

		if(callback != null) {
			parms.OnComplete(callback);
		}

		// Start the tween
		this.Value = from;
		// Value is set first so the tween runs from the start value and the text shows it at once;
		// HOTween finds Value by its name.
		return HOTween.To(this, duration, parms);
	}
}
