/*
 * Builds a slot screen's machine from its config and drives one spin at a time against the engine.
 * Awake loads the config from the machine's bundle or Resources and creates the machine, and Start
 * gives each reel its strip. Spin runs SpinSequence on UnityRunner: the engine settles the result
 * first, then the reels stop on it one by one. The sequence pauses twice on flags other code
 * clears: m_waiting through RaiseWaitComplete after the bonus or free-spin screen that
 * OnBonusRound or OnFreeSpin started, and m_animationComplete through RaiseAnimationComplete after
 * the level-up or blocking dialogs. After both it saves the user and, while autospinning, spins
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// A legacy slot screen: builds its machine from its config, spins its reels against the engine and raises
/// the events the game states follow (free spins, bonus round, nothing left to spin).
/// </summary>
public class SlotMachineView : ScreenBehavior
{
	/// <summary>
	/// Resource names looked up in spin.AllWinnings() to decide whether a spin raises OnBonusRound
	/// or OnFreeSpin.
	/// </summary>
	public const string FreeSpinResource = "FreeSpin";
	public const string BonusResource = "Bonus";

	/// <summary>
	/// The config TextAsset of this screen; empty means "&lt;machine&gt;_config" of the machine being loaded.
	/// </summary>
	public string ConfigName;
	/// <summary>
	/// Index i must be reel i of the config; when the prefab has none, SetupReels fills this list
	/// from GameLogic.ReelPrefab.
	/// </summary>
	public List<ReelView> Reels = new List<ReelView>();
	public GameObject Content;
	public DooberEmitter ExpEmitter;
	public tk2dUIItem DragArea;

	/// <summary>
	/// One object per payline of the config, shown while that line pays.
	/// </summary>
	public GameObject[] PaylineObjects = new GameObject[0];
	/// <summary>
	/// Seconds each winning line stays up before CycleLines moves to the next, and how long
	/// ShowAllPaylines keeps every payline shown.
	/// </summary>
	public float LineDisplayTime = 1.5f;
	public float AutoSpinDelay = 0.5f;

	/// <summary>
	/// Parallel arrays: the name at index i selects the offset at index i, which is added to the
	/// home position.
	/// </summary>
	public string[] PositionNames = new string[0];
	public Vector3[] PositionOffsets = new Vector3[0];
	public float PositionTweenTime = 0.3f;

	private readonly Dictionary<string, GameObject> m_winEffects = new Dictionary<string, GameObject>();
	private Vector3 m_homePosition;
	/// <summary>
	/// Set by Spin and cleared when SpinSequence ends or the bet can't be afforded, so a second
	/// Spin call meanwhile does nothing.
	/// </summary>
	private bool m_busy;
	private bool m_waiting;
	private bool m_animationComplete;
	/// <summary>
	/// Counts OnSpinCompleted events from the reels; reset to zero at the start of each spin.
	/// </summary>
	private int m_reelsStopped;
	private Coroutine m_lineCycle;
	/// <summary>
	/// Starts as the config's SpinningSpeed; zero or less makes each reel use its own DefaultSpeed.
	/// </summary>
	private float m_spinSpeed;

	public event EventHandler<FreeSpinEventArgs> OnFreeSpin;
	public event EventHandler OnBonusRound;
	public event EventHandler OnCannotAffordSpin;

	public ISlotMachine Machine { get; private set; }
	public UILogic UI { get; set; }
	public GameObject DooberTarget { get; set; }
	public bool DragModeEnabled { get; set; }

	public SlotConfig Config
	{
		get { return Machine != null ? Machine.Config as SlotConfig : null; }
	}

	private GameLogic Game { get; set; }

	private SlotsStateMachine SlotsStateMachine
	{
		get { return GetStateMachine() as SlotsStateMachine; }
	}

	/// <summary>
	/// If no config loads, Machine stays null: Spin then returns at once and SetupReels does
	/// nothing.
	/// </summary>
	private void Awake()
	{
		m_homePosition = transform.localPosition;
		Game = GetComponentInParent<GameLogic>();
		UI = FindObjectOfType<UILogic>();

		SlotConfig config = LoadConfig();
		if (config == null)
		{
			Debug.LogError("SlotMachineView " + name + " has no config " + ConfigName);
			return;
		}
		Machine = config.CreateMachine(new CrossFeatureStateContainer());
		m_spinSpeed = config.SpinningSpeed;
		// Only the main slot publishes its config as the primary one.
		if (Game != null && Game.MainSlot == this)
		{
			Game.CurrentPrimarySlotConfig = config;
		}

		if (UI != null)
		{
			UI.InitMachineUI(config);
		}
	}

	private void Start()
	{
		SetupReels();
		DragModeEnabled = true;
		if (DragArea != null)
		{
			DragArea.OnRelease += DragArea_OnRelease;
		}
	}

	protected override ScreenStateMachine CreateStateMachine()
	{
		// Called lazily through GetStateMachine, so it relies on Awake having created Machine; a
		// free-spin config gets the autospinning variant.
		SlotsStateMachine stateMachine = Config != null && Config.MachineCategory == MachineConfig.MACHINE_TYPE_FREE_SPIN
			? new AutoSpinSlotsStateMachine()
			: new SlotsStateMachine();
		stateMachine.View = this;
		stateMachine.SlotMachine = Machine;
		return stateMachine;
	}

	private SlotConfig LoadConfig()
	{
		string configName = ConfigName;
		if (string.IsNullOrEmpty(configName))
		{
			LoadTarget target = FindObjectOfType<LoadTarget>();
			if (target == null)
			{
				return null;
			}
			// A machine named X uses the asset "X_config".
			configName = target.MachineName + "_config";
		}

		TextAsset asset = LoadConfigAsset(configName);
		if (asset == null)
		{
			return null;
		}

		using (Stream stream = new MemoryStream(asset.bytes))
		{
			return new SlotConfig(stream);
		}
	}

	/// <summary>
	/// Gives every reel its strip; reels missing from the prefab are made from the loader's reel prefab.
	/// </summary>
	private void SetupReels()
	{
		SlotConfig config = Config;
		if (config == null)
		{
			return;
		}

		Transform reelParent = Content != null ? Content.transform : transform;
		// Reels are created only when the prefab supplies none; without a BoxCollider the width is
		// 0 and every reel sits at the origin.
		if (Reels.Count == 0 && Game != null && Game.ReelPrefab != null)
		{
			for (int i = 0; i < config.ReelCount; i++)
			{
				GameObject reelObject = Util.InstantiateOnParent(Game.ReelPrefab, reelParent);
				ReelView reelView = reelObject.GetComponent<ReelView>();
				if (reelView == null)
				{
					reelView = reelObject.AddComponent<ReelView>();
				}
				BoxCollider reelBox = reelObject.GetComponent<BoxCollider>();
				float reelWidth = reelBox != null ? reelBox.size.x : 0f;
				// Centres the row on zero: with 5 reels of width 2, reel 0 sits at (0 − 2) × 2 =
				// −4 and reel 4 at +4.
				reelObject.transform.localPosition = new Vector3((i - (config.ReelCount - 1) / 2f) * reelWidth, 0f, 0f);
				Reels.Add(reelView);
			}
		}

		// Bounded by both counts; reels beyond the config's ReelCount get no strip or event
		// handler.
		for (int i = 0; i < Reels.Count && i < config.ReelCount; i++)
		{
			ReelView reel = Reels[i];
			BoxCollider box = reel.GetComponent<BoxCollider>();
			if (box != null)
			{
				reel.Size = new Vector2(box.size.x, box.size.y);
			}
			if (Game != null)
			{
				reel.ArtSet = Game.ArtSet;
			}
			reel.ReelIndex = i;
			reel.SlotConfig = config;
			reel.MachineName = config.Name;
			reel.VisibleSymbols = config.VisibleSymbolsPerReel;
			reel.Symbols = config.Layout[i];
			// A random starting stop so the reels don't all show the same strip position before
			// the first spin.
			reel.ReelPosition = UnityEngine.Random.Range(0, config.Layout[i].Count);
			// Feeds m_reelsStopped, which SpinSequence polls to know every stopped reel has
			// landed.
			reel.OnSpinCompleted += Reel_OnSpinCompleted;
		}
	}

	/// <summary>
	/// Loads the win animation of each symbol and points the experience doobers at their target.
	/// </summary>
	public void BuildEffects()
	{
		if (ExpEmitter != null)
		{
			ExpEmitter.Target = DooberTarget;
		}

		m_winEffects.Clear();
		SlotConfig config = Config;
		if (config == null)
		{
			return;
		}
		// Each distinct non-null symbol on any reel strip is handled once.
		foreach (Symbol symbol in config.Layout.SelectMany(reel => reel).Select(w => w.Symbol).Where(s => s != null).Distinct())
		{
			if (m_winEffects.ContainsKey(symbol.Name) || string.IsNullOrEmpty(symbol.ArtAsset))
			{
				continue;
			}
			// An ArtAsset "symbol_seven" gives config.Name + "Animations/VFX_Win_seven"; the
			// bundle lookup uses only the part after the last slash.
			string assetName = config.Name + "Animations/VFX_Win_" + symbol.ArtAsset.Replace("symbol_", string.Empty);
			GameObject effect = null;
			if (SlotLoader.LatestLoader != null && SlotLoader.LatestLoader.Bundle != null)
			{
				effect = SlotLoader.LatestLoader.Bundle.LoadAsset(assetName.Substring(assetName.LastIndexOf('/') + 1)) as GameObject;
			}
			if (effect == null)
			{
				effect = Resources.Load<GameObject>(assetName);
			}
			// A missing effect is stored as null, and ShowWinning then highlights the symbol
			// without an effect.
			m_winEffects[symbol.Name] = effect;
		}
	}

	public void SetReelSpinSpeed(float speed)
	{
		m_spinSpeed = speed;
	}

	public void StartSpinningAllReels()
	{
		foreach (ReelView reel in Reels)
		{
			// Dividing by the speed scale makes quick autospin faster: a modifier of 0.5 doubles
			// the speed, while the waits in SpinSequence are multiplied by it and halve.
			reel.StartSpin((m_spinSpeed > 0f ? m_spinSpeed : reel.DefaultSpeed) / SpinSpeedScale(), true);
		}
	}

	public void Spin()
	{
		if (m_busy || Machine == null)
		{
			return;
		}
		m_busy = true;
		// the sequence outlives this screen being hidden during a bonus or free spins
		UnityRunner.Instance.StartCoroutine(SpinSequence());
	}

	private IEnumerator SpinSequence()
	{
		User user = UserManager.Instance.User;
		double bet = user.BetAmount;

		// The bet is checked before anything changes: busy is cleared and OnCannotAffordSpin is
		// raised without spinning.
		if (!Machine.CanSpin(bet, user))
		{
			m_busy = false;
			if (OnCannotAffordSpin != null)
			{
				OnCannotAffordSpin(this, EventArgs.Empty);
			}
			yield break;
		}

		ClearWins();
		// The engine decides the whole outcome here; the reels below only animate toward its
		// FinalPositions.
		Spin spin = Machine.Spin(bet, user, new SpinOptions());
		SlotsStateMachine.LastSpin = spin;

		double credits = user.Credits;
		double won = spin.GetCreditsAwarded();
		if (UI != null && UI.CurrentSlotMachineUI != null)
		{
			// Shows user.Credits less this spin's award, so the win appears only when ShowWins
			// later shows the full balance.
			UI.CurrentSlotMachineUI.UpdateCredits(credits - won, true, false);
			UI.CurrentSlotMachineUI.UpdateWin(0, false, true);
		}

		m_reelsStopped = 0;
		StartSpinningAllReels();
		yield return new WaitForSeconds(Config.SpinTimeBeforeFirstStop * SpinSpeedScale());

		List<int> anticipation = spin.Result.AnticipationResults != null ? spin.Result.AnticipationResults.Reels : null;
		// Only reels that have a final position are stopped and counted, so the wait below ends
		// once that many have landed.
		int stopping = Math.Min(Reels.Count, spin.Result.FinalPositions.Count);
		for (int i = 0; i < stopping; i++)
		{
			Reels[i].CompleteSpinAt(spin.Result.FinalPositions[i], true, anticipation);
			yield return new WaitForSeconds(Config.SpinTimeBetweenEachStop * SpinSpeedScale());
		}
		while (m_reelsStopped < stopping)
		{
			yield return null;
		}
		ShowStickySymbols(user);

		List<Resource> awards = spin.AllWinnings();
		// A bonus takes precedence over free spins, and free spins are not raised from the
		// autospin state machine that plays a free-spin screen.
		if (awards.Exists(r => r.Name == BonusResource && r.Count > 0) && OnBonusRound != null)
		{
			yield return UnityRunner.Instance.StartCoroutine(WaitFor(() => OnBonusRound(this, EventArgs.Empty)));
		}
		else if (!(SlotsStateMachine is AutoSpinSlotsStateMachine) && awards.Exists(r => r.Name == FreeSpinResource && r.Count > 0) && OnFreeSpin != null)
		{
			yield return UnityRunner.Instance.StartCoroutine(WaitFor(() => OnFreeSpin(this, new FreeSpinEventArgs())));
		}

		// Read again after any bonus or free-spin hand-off has returned, before it is added to the
		// autospin total and shown.
		won = spin.GetCreditsAwarded();
		AutoSpinSlotsStateMachine autoSpin = SlotsStateMachine as AutoSpinSlotsStateMachine;
		if (autoSpin != null)
		{
			autoSpin.TotalWinnings += won;
		}

		// a level-up grants its credits now: the HUD then shows them with the wins
		bool leveledUp = user.CheckLevelUp();
		ShowWins(spin, won);

		// Cleared before the dialogs start; exactly one of the three branches below leads to it
		// being set.
		m_animationComplete = false;
		if (leveledUp && UI != null)
		{
			List<Bet> oldBets = Machine.GetBetsForLevel(user.Level.LevelNum - 1);
			List<Bet> newBets = Machine.GetBetsForLevel(user.Level.LevelNum);
			// A new bet is unlocked when the new level lists more bets, e.g. 4 before and 5 after,
			// and the dialog then shows the last bet's amount.
			bool hasNewBet = newBets.Count > oldBets.Count;
			UI.ShowLevelUpDialog(user.Level, hasNewBet, hasNewBet ? newBets[newBets.Count - 1].BetAmount : 0);
		}
		else if (Game != null)
		{
			Game.WaitForBlockingDialog();
		}
		else
		{
			m_animationComplete = true;
		}
		while (!m_animationComplete)
		{
			yield return null;
		}

		UserManager.Instance.Save(true);
		m_busy = false;

		SlotsStateMachine stateMachine = SlotsStateMachine;
		// Autospin resumes only on an active screen, and the flag is checked again after the delay
		// so turning autospin off during the delay cancels the next spin.
		if (stateMachine.Autospinning && gameObject.activeInHierarchy)
		{
			yield return new WaitForSeconds(AutoSpinDelay);
			if (stateMachine.Autospinning)
			{
				Spin();
			}
		}
	}

	/// <summary>
	/// Hands the game to a free spin or bonus screen and waits until that screen hands it back.
	/// </summary>
	private IEnumerator WaitFor(Action raise)
	{
		// Set before raising the event so a handler that calls RaiseWaitComplete at once is not
		// lost.
		m_waiting = true;
		raise();
		while (m_waiting)
		{
			yield return null;
		}
	}

	private void ShowWins(Spin spin, double won)
	{
		User user = UserManager.Instance.User;
		if (UI != null && UI.CurrentSlotMachineUI != null)
		{
			UI.CurrentSlotMachineUI.UpdateWin(won, false, false);
			UI.CurrentSlotMachineUI.UpdateCredits(user.Credits, false, false);
			UI.CurrentSlotMachineUI.UpdateExp(user.Exp, false, 1f);
		}

		// Only line and scatter winnings with at least one cell are highlighted; other winnings
		// only update the HUD amounts.
		List<Winning> lines = spin.Result.Winnings.Where(w => WinningCells(w).Count > 0).ToList();
		if (lines.Count == 0)
		{
			return;
		}

		foreach (ReelView reel in Reels)
		{
			reel.DimEverything();
		}
		foreach (Winning winning in lines)
		{
			ShowWinning(winning);
		}

		if (ExpEmitter != null && spin.AllWinnings().Exists(r => r.Name == "Exp" && r.Count > 0))
		{
			ExpEmitter.Emit(5, 0.5f, new Rect(-1f, -1f, 2f, 2f));
		}

		// A single winning line stays shown; with several, CycleLines takes over until ClearWins
		// stops it.
		if (lines.Count > 1)
		{
			m_lineCycle = StartCoroutine(CycleLines(lines));
		}
	}

	private IEnumerator CycleLines(List<Winning> lines)
	{
		// All lines stay lit for LineDisplayTime first, then one line at a time, wrapping: with 3
		// lines the order is 0, 1, 2, 0 and so on.
		yield return new WaitForSeconds(LineDisplayTime);
		int index = 0;
		while (true)
		{
			HidePaylines();
			foreach (ReelView reel in Reels)
			{
				reel.StopAllSymbolAnimations();
				reel.DimEverything();
			}
			ShowWinning(lines[index]);
			index = (index + 1) % lines.Count;
			yield return new WaitForSeconds(LineDisplayTime);
		}
	}

	private void ShowWinning(Winning winning)
	{
		foreach (SymbolWithPosition cell in WinningCells(winning))
		{
			// Cells whose reel index is outside Reels are skipped.
			if (cell.x < 0 || cell.x >= Reels.Count)
			{
				continue;
			}
			SymbolView symbol = Reels[cell.x].GetSymbolAtRelative(cell.y);
			if (symbol != null)
			{
				GameObject effect = null;
				if (cell.Symbol != null)
				{
					m_winEffects.TryGetValue(cell.Symbol.Name, out effect);
				}
				symbol.ShowWin(effect);
			}
		}

		WinningLine line = winning as WinningLine;
		if (line != null && Config != null)
		{
			// The payline's index in the config order selects its object in PaylineObjects; lines
			// without an object light only their symbols.
			int paylineIndex = Config.Paylines.IndexOf(line.Payline);
			if (paylineIndex >= 0 && paylineIndex < PaylineObjects.Length && PaylineObjects[paylineIndex] != null)
			{
				PaylineObjects[paylineIndex].SetActive(true);
			}
		}
	}

	private static List<SymbolWithPosition> WinningCells(Winning winning)
	{
		WinningLine line = winning as WinningLine;
		if (line != null && line.Symbols != null)
		{
			return line.Symbols;
		}
		WinningScatter scatter = winning as WinningScatter;
		if (scatter != null && scatter.Symbols != null)
		{
			return scatter.Symbols;
		}
		return new List<SymbolWithPosition>();
	}

	public void ShowAllPaylines()
	{
		foreach (GameObject payline in PaylineObjects)
		{
			if (payline != null)
			{
				payline.SetActive(true);
			}
		}
		// Restarts the hide timer, so repeated calls keep the paylines up for a full
		// LineDisplayTime from the last call.
		CancelInvoke("HidePaylines");
		Invoke("HidePaylines", LineDisplayTime);
	}

	private void HidePaylines()
	{
		foreach (GameObject payline in PaylineObjects)
		{
			if (payline != null)
			{
				payline.SetActive(false);
			}
		}
	}

	private void ClearWins()
	{
		// The line cycle is stopped first so it can't light a line again after everything is
		// hidden.
		if (m_lineCycle != null)
		{
			StopCoroutine(m_lineCycle);
			m_lineCycle = null;
		}
		HidePaylines();
		foreach (ReelView reel in Reels)
		{
			reel.StopAllSymbolAnimations();
		}
	}

	public void RaiseClearAnimations()
	{
		ClearWins();
	}

	public void StopAnimations(bool resetWinAmount)
	{
		ClearWins();
		if (resetWinAmount && UI != null && UI.CurrentSlotMachineUI != null)
		{
			UI.CurrentSlotMachineUI.ResetWinAmount();
		}
	}

	/// <summary>
	/// The level-up dialog or the blocking dialogs shown after a spin are done: the spin may finish.
	/// </summary>
	public void RaiseAnimationComplete()
	{
		m_animationComplete = true;
	}

	/// <summary>
	/// The free spin or bonus screen handed the game back: the spin that started it may finish.
	/// </summary>
	public void RaiseWaitComplete()
	{
		m_waiting = false;
	}

	private void ShowStickySymbols(User user)
	{
		if (user.BuffManager == null)
		{
			return;
		}
		foreach (StickySymbolBuff buff in user.BuffManager.ActiveBuffs.OfType<StickySymbolBuff>())
		{
			// Buffs that point at a reel outside Reels are ignored.
			if (buff.X >= 0 && buff.X < Reels.Count)
			{
				Reels[buff.X].SetStickySymbol(buff.Y, buff.StuckSymbol);
			}
		}
	}

	public void WipeStickySymbols()
	{
		foreach (ReelView reel in Reels)
		{
			reel.ClearStickySymbols();
		}
	}

	/// <summary>
	/// Moves the reels to a named layout position (e.g. "tournament" when the tournament panel shows).
	/// </summary>
	public void SetPosition(string position, bool animate)
	{
		Vector3 target = m_homePosition;
		// An unknown name, or one without a matching offset, returns the reels to the home
		// position recorded in Awake.
		int index = Array.IndexOf(PositionNames, position);
		if (index >= 0 && index < PositionOffsets.Length)
		{
			target += PositionOffsets[index];
		}

		HOTween.Kill(transform);
		if (animate)
		{
			HOTween.To(transform, PositionTweenTime, new TweenParms().Prop("localPosition", target));
		}
		else
		{
			transform.localPosition = target;
		}
	}

	/// <summary>
	/// A still copy of this screen's content for the flip transition.
	/// </summary>
	public GameObject TakeSnapshot(Camera camera)
	{
		GameObject source = Content != null ? Content : gameObject;
		GameObject snapshot = Instantiate(source, source.transform.position, source.transform.rotation);
		// Every script in the copy is disabled so the snapshot only shows the content and runs
		// none of its logic.
		foreach (MonoBehaviour behaviour in snapshot.GetComponentsInChildren<MonoBehaviour>(true))
		{
			behaviour.enabled = false;
		}
		if (camera != null)
		{
			// Centres the copy on the camera while keeping the source's depth.
			snapshot.transform.position = new Vector3(camera.transform.position.x, camera.transform.position.y, source.transform.position.z);
		}
		// Returned inactive; the caller shows it when the flip starts.
		snapshot.SetActive(false);
		return snapshot;
	}

	/// <summary>
	/// Quick autospin shortens the spin times (GameLogic.SpinSpeedModifier &lt; 1).
	/// </summary>
	private float SpinSpeedScale()
	{
		return Game != null ? Game.SpinSpeedModifier : 1f;
	}

	private void Reel_OnSpinCompleted(object sender, EventArgs e)
	{
		m_reelsStopped++;
	}

	private void DragArea_OnRelease()
	{
		// A release on the drag area spins through GameLogic, like the spin button, only while
		// drag mode is on.
		if (DragModeEnabled && Game != null)
		{
			Game.UISpin();
		}
	}

	private void OnDestroy()
	{
		if (DragArea != null)
		{
			DragArea.OnRelease -= DragArea_OnRelease;
		}
	}
}
