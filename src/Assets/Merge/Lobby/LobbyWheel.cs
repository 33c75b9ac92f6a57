/*
 * Drives a twelve-slot prize wheel in the lobby. It builds the symbols and a ring of rim lights,
 * turns the wheel image through tweens and per-frame changes to the Rotation property, and lands
 * the wheel on a requested reward. A spin moves through the SpinState values in order: StartSpin
 * winds up in Starting, and that tween's completion switches to Spinning, where Update turns the
 * wheel at Speed. StopAtReward then moves to Ending and eases onto a chosen slot, and that tween's
 * completion returns to Idle and plays the win effect. Every Rotation change feeds
 * LastRotationDelta, which UpdateArrow uses to flick the pointer at each divider it passes.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine.Config;
using Holoville.HOTween;

using System;
using System.Linq;

public class LobbyWheel : MonoBehaviour {
	private const float TwoPI = (float)(Mathf.PI * 2.0f);
	private const float HalfPI = (float)(Mathf.PI * 0.5f);
	/// <summary>
	/// Twelve slots; WheelOrder, the symbol offsets and GetWinSpotIndex all rely on this count.
	/// </summary>
	private const int NumSymbols = 12;
	private const float MaxSpeed = 4.0f;
	/// <summary>
	/// Angular width of one slot; twelve of them add up to about one full turn (12 × 0.5235 ≈
	/// 6.282), and SymbolRads is half of it, so each symbol sits mid-slot.
	/// </summary>
	private const float DividerRads = 0.5235f;
	private const float SymbolRads = 0.2617f;
	private const float LightRads = 0.1308f;
	/// <summary>
	/// Reference angle in rotation space that both StopAtReward and GetWinSpotIndex subtract from,
	/// so a stop computed by one is read back as the same slot by the other.
	/// </summary>
	private const float WinningRotationPosition = 6.0202003f;
	/// <summary>
	/// Longest step UpdateArrow samples between two frames' rotations, so a large per-frame move
	/// still catches each divider it crosses.
	/// </summary>
	private const float PegSizeRadians = 0.10470001f;
	private const float WinningRotationOffsetMin = 0.0655f;
	private const float WinningRotationOffsetMax = 0.4635f;
	private const float LightRadius = 21.0f;
	private const float ArrowRotationSpeed = 0.01f;
	private const float MaxArrowRotation = (float)(Mathf.PI / 9.0f);

	public LobbyWheelSymbol SymbolPrefab = null;
	public tk2dSprite WheelLightPrefab = null;
	public GameObject SymbolHolder = null;
	public GameObject RimLightHolder = null;

	public tk2dSprite WheelImage = null;
	public tk2dSprite WheelRim = null;

	public tk2dUIItem SpinButton = null;
	public tk2dUIItem SpinAlternateButton = null;

    /// <summary>
    /// Only read in this class; while false, symbols are parented to WheelImage and turn with it
    /// instead of being repositioned in the Rotation setter.
    /// </summary>
    private static bool RotatingSymbols = false;

	public tk2dSprite PrizeResultDisplay = null;
	public tk2dTextMesh SpinWheelAmountText = null;
    public tk2dTextMesh PrizeAmountText = null;

	public GameObject ArrowPointer = null;

	public tk2dUIItem BackToLobbyButton = null;

	public CreditView CreditView = null;
	public DooberEmitter CreditEmitter = null;
	public DooberEmitter DiamondEmitter = null;

	public WheelSound Sound = null;
	private LobbyWheel.SpinState State { get; set; }
	private List<LobbyWheelSymbol> Symbols { get; set; }
	private List<tk2dSprite> WheelLights { get; set; }

	/// <summary>
	/// Payout per reward type, set by UpdatePayouts; while null, symbol labels stay hidden and the
	/// prize amount text is left unchanged.
	/// </summary>
	private Dictionary<Engine.Config.WheelRewardType, double> PayoutMap { get; set; }

	/// <summary>
	/// Reward for each slot index, in the same order as Symbols; only credit sizes appear here, so
	/// StopAtReward can land only on those.
	/// </summary>
	private static Engine.Config.WheelRewardType[] WheelOrder = new Engine.Config.WheelRewardType[] {
		Engine.Config.WheelRewardType.CREDITS_SMALL,
		Engine.Config.WheelRewardType.CREDITS_LARGE,
		Engine.Config.WheelRewardType.CREDITS_SMALL,
		Engine.Config.WheelRewardType.CREDITS_MEDIUM,
		Engine.Config.WheelRewardType.CREDITS_MEDIUM,
		Engine.Config.WheelRewardType.CREDITS_SMALL,
		Engine.Config.WheelRewardType.CREDITS_HUGE,
		Engine.Config.WheelRewardType.CREDITS_MEDIUM,
		Engine.Config.WheelRewardType.CREDITS_LARGE,
		Engine.Config.WheelRewardType.CREDITS_MEDIUM,
		Engine.Config.WheelRewardType.CREDITS_SMALL,
		Engine.Config.WheelRewardType.CREDITS_LARGE,
	};

	/// <summary>
	/// Radians per second the wheel turns while Spinning; it also scales both tween durations.
	/// </summary>
	public float Speed { get; set; }
	private float ArrowRotationRads { get; set; }
	/// <summary>
	/// Old rotation minus new rotation from the last Rotation set; it is positive while the wheel
	/// turns forward (decreasing rotation), the only direction UpdateArrow reacts to.
	/// </summary>
	private float LastRotationDelta { get; set; }
	/// <summary>
	/// Extra stop rotation chosen by StopAtReward; GetWinSpotIndex adds it back so the result
	/// cancels, and StartSpin resets it to zero.
	/// </summary>
	private float WinRotationOffset { get; set; }
	/// <summary>
	/// HOTween tweens this by the property name "ArrowRotation", so renaming it breaks
	/// UpdateArrow's tweens; setting it also turns ArrowPointer.
	/// </summary>
	public float ArrowRotation {
		get {
			return ArrowRotationRads;
		}
		set {
			ArrowRotationRads = value;
			ArrowPointer.transform.localRotation = Quaternion.AngleAxis(ArrowRotationRads * Mathf.Rad2Deg, Vector3.forward);
		}
	}

	private float PegFloat { get; set; }
	private int PegIndex { get; set; }
	private float PegDecimal { get; set; }
	/// <summary>
	/// Divider index that last triggered a peg hit; starting at -1 means the first divider always
	/// plays.
	/// </summary>
	private int LastPegIndex = -1;

	/// <summary>
	/// Receives spin-button clicks; the wheel itself does not start spinning on a click.
	/// </summary>
	public Action<LobbyWheel> OnSpinClick { get; set; }
	
	private static readonly float SymbolDistance = 14.5f;

	private void Start() {
		// Without a prefab or holder the wheel is left unbuilt, and Symbols and WheelLights stay
		// null.
		if (SymbolPrefab == null || SymbolHolder == null) {
			return;
		}

		if (PrizeResultDisplay != null) {
			PrizeResultDisplay.gameObject.SetActive(false);
		}

		State = LobbyWheel.SpinState.Idle;
		Speed = MaxSpeed;

		Symbols = new List<LobbyWheelSymbol>();
		
		for (int i = 0; i < NumSymbols; i++) {
			LobbyWheelSymbol symanker = Instantiate(SymbolPrefab) as LobbyWheelSymbol;
			symanker.transform.parent = SymbolHolder.transform;
			// Example: slot 3 sits at 3 × 0.5235 + 0.2617 = 1.8322 rad, the middle of its slot.
			symanker.OffsetRadians = (i * DividerRads) + SymbolRads;
			symanker.Index = i;

			symanker.Sprite.SetSprite(GetSpriteNameForReward(WheelOrder[i]));
            // PayoutMap is filled here only if UpdatePayouts ran before Start; otherwise the
            // labels are hidden now and UpdatePayouts shows them later. RESPIN slots never get a
            // label.
            if (PayoutMap != null && PayoutMap.ContainsKey(WheelOrder[i]) && WheelOrder[i] != Engine.Config.WheelRewardType.RESPIN)
            {
                if (RotatingSymbols)
                {
                    symanker.Text.text = Util.CreditFormat(PayoutMap[WheelOrder[i]], true, false, Util.DecimalFormat.OptionalDecimals);
                }
                else
                {
                    // N0 prints the whole amount with group separators and no decimals, for
                    // example 25000 as "25,000" in an English culture.
                    symanker.Text.text = string.Format("{0:N0}", PayoutMap[WheelOrder[i]]);
                }
            }
            else
            {
                symanker.Text.gameObject.SetActive(false);
            }
			symanker.transform.localPosition = GetPosition(symanker.OffsetRadians);
            // Each symbol is turned to its own angle and reparented under WheelImage, so rotating
            // the image carries it along.
            if (!RotatingSymbols)
            {
                symanker.transform.localRotation = Quaternion.AngleAxis(symanker.OffsetRadians * Mathf.Rad2Deg, Vector3.forward);
                symanker.transform.parent = WheelImage.transform;
			}
			Symbols.Add(symanker);
		}

		WheelLights = new List<tk2dSprite>();
		// 48 rim lights, four per slot and evenly spaced; lights 0 to 3 and 45 to 47 are created
		// but hidden, yet they still count in WheelLights and in every index calculation on it.
		for (int i = 0; i < NumSymbols * 4; i++) {
			WheelLights.Add(CreateWheelLight(i * (TwoPI / (NumSymbols * 4))));
			if( i  < 4 || i > 44 )
				WheelLights[WheelLights.Count -1].gameObject.SetActive(false);
		}

		// Shows the slot under the pointer before any spin.
		SetPrizeDisplay(GetRewardAtCurrentPosition());

		SpinButton.OnClick += SpinButton_OnClick;
		if (SpinAlternateButton != null) {
			SpinAlternateButton.OnClick += SpinButton_OnClick;
		}
	}

	/// <summary>
	/// The map is stored even when the symbols don't exist yet, so a later Start can use it; once
	/// the symbols exist, each label that has a payout is rewritten and shown again. Slots with no
	/// entry keep their old text and visibility.
	/// </summary>
	public void UpdatePayouts(Dictionary<Engine.Config.WheelRewardType, double> payoutMap) {
		this.PayoutMap = payoutMap;
		if (Symbols == null || Symbols.Count <= 0) {
			return;
		}
		for (int i = 0; i < WheelOrder.Length; i++) {
            if (payoutMap.ContainsKey(WheelOrder[i]) && WheelOrder[i] != Engine.Config.WheelRewardType.RESPIN) {
                if (RotatingSymbols)
                {
                    Symbols[i].Text.text = Util.CreditFormat(PayoutMap[WheelOrder[i]], true, false, Util.DecimalFormat.OptionalDecimals);
                }
                else
                {
                    Symbols[i].Text.text = string.Format("{0:N0}", PayoutMap[WheelOrder[i]]);
                }
                Symbols[i].Text.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Each frame depends on the state: Spinning turns the wheel, Ending moves three pairs of lit
	/// lights with the wheel, Starting only refreshes the prize, and Idle blinks alternate lights.
	/// Every state then runs UpdateArrow, which ignores Idle.
	/// </summary>
	private void Update() {
		switch(State) {
			case LobbyWheel.SpinState.Spinning: {
				Rotation -= Speed * Time.deltaTime;
				SetPrizeDisplay(GetRewardAtCurrentPosition());
				break;
			}
			case LobbyWheel.SpinState.Ending: {
				var ls = new int[3 * 2];
			    for(int i = 0; i < 3; ++i)
			    {
			        // Three pairs of neighbouring lights, 120 degrees apart, follow the wheel's
			        // angle. Example with 48 lights and rotation π: the starts are 24, 40 and 56,
			        // so after the modulo below, lights 24, 25, 40, 41, 8 and 9 are lit.
			        var start = (int)((RotationInRadians + i * 2 * Mathf.PI/3)/(2 * Mathf.PI)*WheelLights.Count);
			        ls[i*2] = start;
			        ls[i*2+1] = start+1;
			    }
                ls = ls.Select(i => (i % WheelLights.Count)).ToArray();
                UpdateLights(ls);
				SetPrizeDisplay(GetRewardAtCurrentPosition());
				break;
			}
			case LobbyWheel.SpinState.Starting: {
				SetPrizeDisplay(GetRewardAtCurrentPosition());
				break;
			}
			case LobbyWheel.SpinState.Idle: {
				// Whole seconds since the level loaded, mod 2, so even and odd lights swap every
				// second.
				int bOn = (int)UnityEngine.Time.timeSinceLevelLoad % 2;
			    for (var i = 0; i < WheelLights.Count; i++)
			    {
			        SetLight(i, (i % 2 == bOn));
			    }
				break;
			}
		}
		UpdateArrow();
	}

	/// <summary>
	/// Splits the last frame's movement into steps no longer than PegSizeRadians and checks whether
	/// any sampled angle lies within a tenth of a slot above a divider. Example: a 0.25 rad move
	/// gives ceil(2.39) = 3 samples 0.0833 rad apart. A hit on a new divider plays the peg sound
	/// and tweens the arrow out to MaxArrowRotation and back to zero in 0.1 s.
	/// </summary>
	private void UpdateArrow() {
		if (State == LobbyWheel.SpinState.Idle) {
			return;
		}

		// Zero or negative deltas, such as no movement or the backswing of StartSpin's ease, never
		// flick the arrow.
		if (LastRotationDelta <= 0) {
			return;
		}

		bool gotPeg = false;
		int checkRotations = (int)Mathf.Ceil(LastRotationDelta / PegSizeRadians);
		if (checkRotations < 1) {
			checkRotations = 1;
		}

		float dividerStep = LastRotationDelta / checkRotations;
		for (int i = 0; i < checkRotations; i++) {
			PegFloat = (Rotation - (i * dividerStep)) / DividerRads;
			PegIndex = (int)PegFloat;
			PegDecimal = PegFloat - PegIndex;
			if (PegDecimal < 0.1f) {
				gotPeg = true;
				break;
			}
		}


		if (gotPeg) {
			// The modulo maps the extra full turns StopAtReward adds back into 0 to 11, and the
			// LastPegIndex check stops one divider from firing on consecutive frames.
			PegIndex %= NumSymbols;
			if (LastPegIndex == PegIndex) {
				return;
			}
			LastPegIndex = PegIndex;
			SlotsAudioManager.Instance.Play(Sound.PegHit, 1f, 0f, -1f);

			float setupTime = 0.05f;

			// Slow it down a little.
			if (LastRotationDelta < 0.03f) {
				// Example: a delta of 0.01 gives 0.05 + 0.02 × 3 = 0.11 s for the outward swing.
				setupTime += (0.03f - LastRotationDelta) * 3f;
			}

			Sequence s = new Sequence();
			s.Append(HOTween.To(this, setupTime, new TweenParms().Prop("ArrowRotation", MaxArrowRotation).Ease(EaseType.Linear)));
			s.Append(HOTween.To(this, 0.1f, new TweenParms().Prop("ArrowRotation", 0).Ease(EaseType.Linear)));
			s.Play();
		}
	}

	public bool IsStarting { 
		get { 
			return State == LobbyWheel.SpinState.Starting; 
		} 
	}

	public bool IsIdle {
		get {
			return State == LobbyWheel.SpinState.Idle;
		}
	}

	private float RotationInRadians = 0;
	public float Rotation {
		get {
			return RotationInRadians;
		}
		// Rotation only wraps upward: a value at or below zero gets one 2π added, while large
		// values are kept, so Rotation can exceed 2π after StopAtReward. The delta is taken before
		// the wrap, so going from 0.05 to -0.02 stores 6.263 but still records a delta of 0.07.
		set {
			LastRotationDelta = RotationInRadians - value;
			RotationInRadians = value;
			if (RotationInRadians <= 0) {
				RotationInRadians += TwoPI;
			}
			WheelImage.transform.localRotation = Quaternion.AngleAxis(RotationInRadians * Mathf.Rad2Deg, Vector3.forward);
			if (RotatingSymbols) {
				for (int i = 0; i < Symbols.Count; i++) {
					Symbols[i].transform.localPosition = GetPosition(Symbols[i].OffsetRadians);
				}
			}
		}
	}

	private void UpdateLights(int[] onLights) {
		bool isLightOn = false;
		for (int i = 0; i < WheelLights.Count; i++) {
			isLightOn = Array.IndexOf(onLights, i) >= 0;
			SetLight(i, isLightOn);
		}
	}

	/// <summary>
	/// The index is wrapped first, so callers may pass any non-negative index.
	/// </summary>
	private void SetLight(int index, bool on) {
		index %= WheelLights.Count;
		if (on) {
			WheelLights[index].SetSprite("RC_edge_light_on");
		} else {
			WheelLights[index].SetSprite("RC_edge_light_off");
		}
	}

	private void SpinButton_OnClick() {
		if (OnSpinClick != null) {
			OnSpinClick(this);
		}
	}

	/// <summary>
	/// Point on the circle of radius SymbolDistance at the symbol's offset plus the current
	/// rotation; the Rotation setter uses it only when RotatingSymbols is set.
	/// </summary>
	private Vector3 GetPosition(float radianOffset) {
		return new Vector3(SymbolDistance * Mathf.Cos(RotationInRadians + radianOffset), SymbolDistance * Mathf.Sin(RotationInRadians + radianOffset));
	}

	/// <summary>
	/// Reward types not listed here give null.
	/// </summary>
	private string GetSpriteNameForReward(WheelRewardType rewardType) {
		switch(rewardType) {
			case WheelRewardType.CREDITS_SMALL:
			case WheelRewardType.CREDITS_MEDIUM:
			case WheelRewardType.CREDITS_LARGE:
			case WheelRewardType.CREDITS_HUGE:
			{
				return "RC_coin_large";
			}
			case WheelRewardType.BONUS:
			{
				return "RC_unlock_large";
			}
			case WheelRewardType.XP_SMALL:
			case WheelRewardType.XP_BONUS:
			{
				return "RC_Diamond_Large";
			}
			case WheelRewardType.RESPIN:
			{
				return "RC_respin";
			}
		}

		return null;
	}

	/// <summary>
	/// Each light sits at LightRadius under RimLightHolder, with z of -0.1.
	/// </summary>
	private tk2dSprite CreateWheelLight(float radianOffset) {
		tk2dSprite holder = Instantiate(WheelLightPrefab) as tk2dSprite;
		holder.transform.parent = RimLightHolder.transform;
		holder.transform.localPosition = new Vector3(LightRadius * Mathf.Cos( radianOffset), LightRadius * Mathf.Sin(radianOffset), -0.1f);
		return holder;
	}

	/// <summary>
	/// Winds up by tweening Rotation down a quarter turn with EaseInBack, which first swings
	/// backward; when that tween ends, Update takes over in Spinning. With Speed 4 the wind-up
	/// lasts (π/2) / (4/π) = π²/8 ≈ 1.23 s. All lights are switched off and the result display is
	/// hidden.
	/// </summary>
	public void StartSpin() {
		State = LobbyWheel.SpinState.Starting;
		WinRotationOffset = 0;

		float setupTime = HalfPI / (Speed / Mathf.PI);
		float endPosition = RotationInRadians - HalfPI;
		// Adding 2π straight to the field leaves the shown angle unchanged and keeps the tween
		// target positive.
		if (endPosition < 0) {
			RotationInRadians += TwoPI;
			endPosition = RotationInRadians - HalfPI;
		}

		HOTween.To(this, setupTime, new TweenParms().Prop("Rotation", endPosition).Ease(EaseType.EaseInBack).OnComplete(delegate(TweenEvent t) {
			State = LobbyWheel.SpinState.Spinning;
		}));
		UpdateLights(new int[0]);

		if (PrizeResultDisplay != null) {
			PrizeResultDisplay.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Picks a random slot that holds the reward and computes the rotation that brings its center
	/// to WinningRotationPosition plus a random offset. It then adds at least two full turns to the
	/// current rotation and eases down to that target. When the tween finishes, the state returns
	/// to Idle, the win prefab spawns at CreditEmitter's position with its sound, and the reward is
	/// shown.
	/// </summary>
	public void StopAtReward(Engine.Config.WheelRewardType rewardType) {
		
		// Determine where we will end up in the rotation.
		var validIndicies = Enumerable.Range(0, WheelOrder.Count()).Where(i => WheelOrder[i] == rewardType).ToArray();
		// If the reward is not on the wheel, the state is left as it is, so a Spinning wheel keeps
		// turning.
		if (validIndicies.Count() == 0) { // This should never happen, but...
			Debug.LogError("Reward type " + rewardType + " not found on the wheel.");
			return;
		}
		int selectedIndexIndex = UnityEngine.Random.Range(0, validIndicies.Count());
		int selectedIndex = validIndicies[selectedIndexIndex];

		float indexRotationPoint = Symbols[selectedIndex].OffsetRadians;
		// Example for slot 0 (offset 0.2617): 6.0202 − 0.2617 = 5.7585 before the random offset;
		// GetWinSpotIndex later removes the same offset and reads back 0.2617, inside slot 0.
		float desiredEndPoint = WinningRotationPosition - indexRotationPoint;

		// With the renovated winning indicies, we must apply a rotation offset to keep it from always landing on the dead center.
		WinRotationOffset = UnityEngine.Random.Range(WinningRotationOffsetMin, WinningRotationOffsetMax);
		desiredEndPoint += WinRotationOffset;

		if (desiredEndPoint < 0) {
			desiredEndPoint += TwoPI;
		}

		State = LobbyWheel.SpinState.Ending;

		// Lets go 2 full rotations before we end, amirite?
		RotationInRadians += TwoPI * 2;
		// The start is now above the target, so the tween only decreases Rotation, which keeps
		// LastRotationDelta positive for the arrow.
		while (RotationInRadians < desiredEndPoint) {
			RotationInRadians += TwoPI;
		}

		// The duration grows with the starting rotation, not with the distance left: with Speed 4
		// it is rotation × π/8, for example about 6.1 s from 15.57 rad.
		float setupTime = RotationInRadians / (Speed / HalfPI);
		HOTween.To(this, setupTime, new TweenParms().Prop("Rotation", desiredEndPoint).Ease(EaseType.EaseOutQuad).OnComplete(delegate(TweenEvent t) {
			State = LobbyWheel.SpinState.Idle;
			
			if (IsCreditReward(rewardType) && CreditEmitter != null) {
				Instantiate(CreditWinPrefab, CreditEmitter.transform.position, Quaternion.identity);
				SlotsAudioManager.Instance.Play(Sound.CreditReward, 1f, 0f, -1f);
            } else if (IsXPReward(rewardType) && DiamondEmitter != null) {
				Instantiate(ExpWinPrefab, CreditEmitter.transform.position, Quaternion.identity );
                SlotsAudioManager.Instance.Play(Sound.XPReward, 1f, 0f, -1f);
            } else if (rewardType == Engine.Config.WheelRewardType.RESPIN) {
				Instantiate(SpinWinPrefab, CreditEmitter.transform.position, Quaternion.identity);
                SlotsAudioManager.Instance.Play(Sound.ExtraSpinReward, 1f, 0f, -1f);
            }
			else if (rewardType == Engine.Config.WheelRewardType.BONUS)
			{
				Instantiate(BonusWinPrefab, CreditEmitter.transform.position, Quaternion.identity);
                SlotsAudioManager.Instance.Play(Sound.BonusGame, 1f, 0f, -1f);
            }

			SetPrizeDisplay(rewardType);
		}));
	}

	/// <summary>
	/// Does nothing without a display; otherwise it shows the reward's sprite and, only when
	/// PayoutMap has that reward, its formatted amount, leaving the previous amount text in place
	/// when it does not.
	/// </summary>
	private void SetPrizeDisplay(WheelRewardType rewardType) {
		if (PrizeResultDisplay == null) {
			return;
		}

		PrizeResultDisplay.SetSprite(GetSpriteNameForReward(rewardType));
		PrizeResultDisplay.gameObject.SetActive(true);

		if(PrizeAmountText != null && PayoutMap != null && PayoutMap.ContainsKey(rewardType))
        {
            PrizeAmountText.text = Util.CreditFormat(PayoutMap[rewardType], true, false, Util.DecimalFormat.OptionalDecimals);
        }
	}

	private bool IsCreditReward(WheelRewardType rewardType) {
		return rewardType == WheelRewardType.CREDITS_SMALL || rewardType == WheelRewardType.CREDITS_MEDIUM || rewardType == WheelRewardType.CREDITS_LARGE || rewardType == WheelRewardType.CREDITS_HUGE;
	}

	private bool IsXPReward(WheelRewardType rewardType) {
		return rewardType == WheelRewardType.XP_SMALL || rewardType == WheelRewardType.XP_BONUS;
	}

	/// <summary>
	/// Called every frame during a spin to show the slot currently under WinningRotationPosition.
	/// </summary>
	private WheelRewardType GetRewardAtCurrentPosition() {
		int index = GetWinSpotIndex();
		return WheelOrder[index];
	}

	private enum SpinState {
		Idle, Starting, Spinning, Ending
	}

	/// <summary>
	/// Turns the rotation into a slot index. It computes WinningRotationPosition − Rotation +
	/// WinRotationOffset, adds 2π until the result is non-negative, and then picks the slot whose
	/// [i, i+1) × DividerRads range holds it. Example: rotation 0.1 with no offset gives 5.9202,
	/// which is slot 11. Positions at or beyond 12 × DividerRads (6.282) match no slot and give 0.
	/// </summary>
	private int GetWinSpotIndex() {
		float position = WinningRotationPosition - Rotation;
		position += WinRotationOffset;
		for (; position < 0; position += TwoPI) { }

		float minSpot = 0;
		float maxSpot = 0;
		for (int i = 0; i < NumSymbols; i++) {
			minSpot = i * LobbyWheel.DividerRads;
			maxSpot = (i + 1) * LobbyWheel.DividerRads;
			if (position >= minSpot && position < maxSpot) {
				return i;
			}
		}

		return 0;
	}

    public void SetWheelSpinCount(double amount)
    {
        if(SpinWheelAmountText != null)
        {
            // Writes the amount with default double formatting.
            SpinWheelAmountText.text = amount.ToString();
        }
    }

    public GameObject CreditWinPrefab;
    public GameObject ExpWinPrefab;
    public GameObject BonusWinPrefab;
    public GameObject SpinWinPrefab;

    /// <summary>
    /// Audio clips for the peg and each win category; serializable so the inspector can fill them.
    /// </summary>
    [Serializable]
    public class WheelSound
    {
        public AudioClip PegHit;
        public AudioClip CreditReward;
        public AudioClip XPReward;
        public AudioClip ExtraSpinReward;
        public AudioClip BonusGame;
    }
}
