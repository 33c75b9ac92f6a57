/*
 * Shows a credit amount in a text mesh and can animate it toward a new value. SetAmount jumps
 * straight to the value, while Increment builds a HOTween sequence that waits StartRollupDelay,
 * starts a looping rollup sound, tweens RollupAmount linearly, stops the sound, then raises
 * CompleteCallback. Each write to RollupAmount reformats the text, and both entry points first
 * kill any running sequence and stop its sound.
 */
using UnityEngine;
using System;
using Holoville.HOTween;

public class CreditAmountTarget : MonoBehaviour {

	public tk2dTextMesh TextField;
	public AudioClip RollUpLoopAudio;
	public float StartRollupDelay;
	public Util.DecimalFormat DecimalFormat; 
	public event Action CompleteCallback;
	private Sequence TweenSequence;
	private double TargetAmount;
	private double rollup;
	private AudioSource RollUpLoopSource {get; set;}
	
	public double RollupAmount {
		get {
			return rollup;
		}
		set {
			rollup = value;
			FormatAmount(rollup);
		}
	}

	// Use this for initialization
	void Start () {

	}

	public void SetAmount(double creditAmount) {
		// Killing the earlier sequence drops its remaining callbacks, so an interrupted rollup
		// does not raise CompleteCallback.
		if(this.TweenSequence != null) {
			this.TweenSequence.Kill();
			this.CleanSound();
		}
		this.TargetAmount = creditAmount;
		this.RollupAmount = creditAmount;
	}

	public void Increment(double creditAmount, bool delta = false, float durationSeconds = 1) {
		if(this.TweenSequence != null) {
			this.TweenSequence.Kill();
			this.CleanSound();
		}

		// Calculate new target
		double target = 0;
		if(!delta) {
			target = creditAmount;
		} else {
			// Delta adds to the previous target, not the displayed value: mid-rollup at 40 toward
			// 100, Increment(50, true) rolls on toward 150.
			target = this.TargetAmount + creditAmount;
		}

		this.TargetAmount = target;

		this.TweenSequence = new Sequence();

		this.TweenSequence.AppendInterval (this.StartRollupDelay);

		// Play Rollup Audio
		this.TweenSequence.AppendCallback(delegate() {
			if(this.RollUpLoopAudio != null && this.TargetAmount > 0) {
				this.RollUpLoopSource = SlotsAudioManager.Instance.Loop(this.RollUpLoopAudio);
			}
		});

		// The property is named by string, so renaming RollupAmount would break the tween without
		// a compile error.
		this.TweenSequence.Append(HOTween.To(this, durationSeconds, new TweenParms()
			.Prop("RollupAmount", new Holoville.HOTween.Plugins.Core.PlugDouble(this.TargetAmount))
			.Ease(Holoville.HOTween.EaseType.Linear)
			));

		this.TweenSequence.AppendCallback(delegate() {
			this.CleanSound();
		});

		this.TweenSequence.AppendCallback(delegate() {
			if(this.CompleteCallback != null) {
				this.CompleteCallback();
			}
		});

		this.TweenSequence.Play();
	}

	private void CleanSound() {

		if(this.RollUpLoopSource != null) {
			this.RollUpLoopSource.Stop();
		}
	}

	private void OnDestroy() {
		this.CleanSound();
	}

	private void FormatAmount(double creditAmount) {
		if(this.TextField != null) {
			this.TextField.text = Util.CreditFormat(creditAmount, false, false, DecimalFormat);
		}
	}
}
