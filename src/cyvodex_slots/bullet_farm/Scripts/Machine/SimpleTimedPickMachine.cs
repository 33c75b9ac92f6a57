/*
 * Runs a timed pick bonus. DoSpin splits one randomly chosen total multiplier into credit rewards,
 * builds one moving pickable per reward and queues the selection, payout and exit operations.
 * After the start time is set, Update activates the pickables one at a time across BonusDuration.
 * Each selection dequeues the next shuffled reward, credits the user and counts up the multiplier
 * display. Exit records stats, updates the win UI and destroys the spawned pickables and
 * background-touch VFX.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

using Engine;

public class SimpleTimedPickMachine : SimpleMachineFeature
{
	public TimedPickableItem PickablePrefab;

	public Transform PickableRoot;
	public List<Transform> SpawnPoints;
	public List<Transform> Waypoints;
	public List<Transform> EndPoints;

	public TouchField BackgroundTouchField;
	public GameObject BackgroundTouchVFX;

	public float BonusDuration;
	public int TotalToSpawn;

	public double MinMultiplierPerSpawn;
	public double MaxMultiplierPerSpawn;

	public float MoveSpeed;

	public int MinWaypoints;
	public int MaxWaypoints;

	public CreditAmountTarget BetAmountTarget;
	public CreditAmountTarget MultiplierTotalDisplay;

	public float MultiplierCountUpDelay;
	public float MultiplierCountUpTime;

	public CountdownTimer Timer;

	public float TimeToWaitAfterEndBonus = 2.0f;

	protected Engine.TimedPickBonusMachine m_pickMachine { get; set; }
	protected WaitForSelectionOperation m_selectOperation { get; set; }

	/// <summary>
	/// This holds every pickable built for the bonus, in spawn order. m_spawnedPickables holds the
	/// activated prefix, so its count is the index of the next one to activate.
	/// </summary>
	protected List<TimedPickableItem> m_pickables;
	protected List<TimedPickableItem> m_spawnedPickables;
	protected List<GameObject> m_spawnedVFX;
	/// <summary>
	/// Rewards are dequeued in shuffled order, so the value of a pick doesn't depend on which
	/// pickable was tapped.
	/// </summary>
	protected Queue<Engine.Resource> m_pickableRewards;

	/// <summary>
	/// DateTime.MinValue means the timed phase hasn't started, and Update does nothing until it
	/// changes.
	/// </summary>
	protected DateTime m_startTime;

	protected double m_totalWinnings { get; set; }

	public override void Init(ISlotMachine machine, SimpleMachineRoot root)
	{
		// The cast below relies on this check, so a machine of the wrong type fails here.
		if (!(machine is TimedPickBonusMachine))
			throw new InvalidOperationException("SimpleTimedPickMachine (View) must have a TimedPickBonusMachine instance. Is the config correct?");

		m_pickMachine = machine as TimedPickBonusMachine;

		m_startTime = DateTime.MinValue;

		if (MultiplierTotalDisplay != null)
		{
			MultiplierTotalDisplay.SetAmount(0);
			MultiplierTotalDisplay.DecimalFormat = Util.DecimalFormat.OptionalDecimals;
		}

		if (BackgroundTouchField != null && BackgroundTouchField.gameObject != null)
			BackgroundTouchField.OnTouch += OnBackgroundTouch;

		base.Init(machine, root);
	}

	public override void DoSpin(FeatureActionResult spin)
	{
		User currentUser = UserManager.Instance.User;

		m_totalWinnings = 0;
		
		m_pickables = new List<TimedPickableItem>();
		m_spawnedPickables = new List<TimedPickableItem>();
		m_spawnedVFX = new List<GameObject>();

		List<Engine.Resource> possibleMultipliers = m_pickMachine.Config.PossibleTotalMultipliers;

		System.Random r = new System.Random();
		// One configured total is picked uniformly.
		int pickedIndex = r.Next(possibleMultipliers.Count);

		double totalMultiplier = possibleMultipliers[pickedIndex].Count;

		List<Engine.Resource> rewards = new List<Resource>();

		// Every spawn but the last draws a random share and subtracts it. The last one takes
		// whatever remains, so the shares add up to the chosen total, give or take rounding.
		for (int i = 0; i < TotalToSpawn; ++i)
		{
			// For example, with a total of 10, Min 1 and Max 3, the bounds are min(3, 7.5) = 3 and
			// min(1, 5) = 1. The caps shrink as the remainder does: a remainder of 2 gives the
			// range [1, 1.5).
			double runningMaxMultiplier = Math.Min(MaxMultiplierPerSpawn, totalMultiplier * 0.75);
			double runningMinMultiplier = Math.Min(MinMultiplierPerSpawn, totalMultiplier * 0.5);

			double multiplier = i == TotalToSpawn - 1 ? totalMultiplier : r.NextDouble() * (runningMaxMultiplier - runningMinMultiplier) + runningMinMultiplier;
			multiplier = Math.Round(multiplier, 2);

			totalMultiplier -= multiplier;

			// Credits are the multiplier times the current bet. For example, 2.35 × 100 = 235.
			rewards.Add(new Engine.Resource() { Name = "Credits", Count = multiplier * currentUser.BetAmount });

			GameObject go = Util.InstantiateOnParent(PickablePrefab.gameObject, PickableRoot);
			TimedPickableItem pick = go.GetComponent<TimedPickableItem>();

			Transform spawnPoint = SpawnPoints[r.Next(SpawnPoints.Count)];

			go.transform.localPosition = spawnPoint.localPosition;

			List<Transform> waypoints = new List<Transform>(Waypoints);

			// Next's upper bound is exclusive, so the +1 lets MaxWaypoints be reached.
			int waypointCount = r.Next(MinWaypoints, MaxWaypoints + 1);

			// Shuffling and then taking gives distinct waypoints in random order, and the chosen
			// end point is always the last stop.
			waypoints.Shuffle();
			waypoints = waypoints.Take(waypointCount).ToList();

			Transform endPoint = EndPoints[r.Next(EndPoints.Count)];
			waypoints.Add(endPoint);

			pick.Init(waypoints, MoveSpeed);

			m_pickables.Add(pick);
		}

		rewards.Shuffle();
		m_pickableRewards = new Queue<Engine.Resource>(rewards);

		MissionAppConfig config = PlatformConstants.GetConfig<MissionAppConfig>();

		// Each pickable's clickable element is offered, and TotalToSpawn selections are expected.
		m_selectOperation = new WaitForSelectionOperation(m_pickables.Select(pick => pick.ClickableElement).ToList(), TotalToSpawn,
														  false /*positiveStayBehavior*/, 
														  0.0f);
		m_selectOperation.OnItemSelected += OnItemSelected;

		OperationQueue.Push(m_selectOperation);
		// Setting the start time is what lets Update begin activating pickables.
		OperationQueue.Append(new LambdaOperation(() => { m_startTime = DateTime.Now; }));

		OperationQueue.Push(new WaitOperation(TimeToWaitAfterEndBonus));

		OperationQueue.Push(new SetSpinButtonStateOperation(this, null, string.Empty, true));
		OperationQueue.Push(new LambdaOperation(UpdateWinAmount));

		OperationQueue.Push(new ShowTransitionOperation(this.Root.FindTransition("ExitBonus", true)));
		OperationQueue.Push(new ChangeMusicOperation(this, spin.CurrentView.Music, 3.0f));
		OperationQueue.Push(new ShowBetButtonStateOperation(this, true));

		OperationQueue.Push(new LambdaOperation(UpdateWinUI));
		OperationQueue.Push(new LambdaOperation(OnExitMachine));

		OperationQueue.Execute();
	}

	public void Update()
	{
		if (m_startTime != DateTime.MinValue)
		{
			double elapsedSeconds = (DateTime.Now - m_startTime).TotalSeconds;

			if (m_spawnedPickables.Count < TotalToSpawn)
			{
				// For example, with BonusDuration 10 and TotalToSpawn 5 the delay is 2 s. At 3.1
				// s, ceil(1.55) = 2, so the second pickable activates. At most one activates per
				// frame, so a frame that falls behind catches up over the next frames.
				float spawnDelay = BonusDuration / TotalToSpawn;

				int spawnIndex = (int)Math.Ceiling(elapsedSeconds / spawnDelay);

				if (m_spawnedPickables.Count < spawnIndex)
				{
					TimedPickableItem pick = m_pickables[m_spawnedPickables.Count];

					pick.Activate();

					m_spawnedPickables.Add(pick);
				}
			}
		}
	}

	private void UpdateWinAmount()
	{
		User currentUser = UserManager.Instance.User;

		StatsManager.Instance.AppendHeartbeatStatsData("Inflow", Root.GetMachineName(), m_totalWinnings);

		// For example, a bet of 100 and winnings of 2500 give 25. The tiers are checked from the
		// highest down, so only one tier is logged.
		double winMultiplier = m_totalWinnings / currentUser.BetAmount;
		UserManager.Instance.User.Stats.TrackWinMultiplier(this.Root.GetMachineName(), winMultiplier);

		if (winMultiplier >= Root.GetSlotConfig().UltraWinThreshold)
			StatsManager.Instance.AppendHeartbeatStatsData("EpicWin", string.Empty, 1.0);
		else if (winMultiplier >= Root.GetSlotConfig().MegaWinThreshold)
			StatsManager.Instance.AppendHeartbeatStatsData("MegaWin", string.Empty, 1.0);
		else if (winMultiplier >= Root.GetSlotConfig().BigWinThreshold)
			StatsManager.Instance.AppendHeartbeatStatsData("BigWin", string.Empty, 1.0);

		// A spin is recorded only when the tournament exists, has started and hasn't expired. The
		// last argument flags winnings at or above the big-win threshold in credits.
		if (currentUser.HasTournamentForMachine(TournamentManger.GenerateTournamentName()) &&
			currentUser.HasTournamantStarted(TournamentManger.GenerateTournamentName()) &&
			!currentUser.HasTournamantExpired(TournamentManger.GenerateTournamentName()))
		{
			currentUser.RecordSpin(TournamentManger.GenerateTournamentName(), currentUser.BetAmount, m_totalWinnings, m_totalWinnings >= Root.GetSlotConfig().BigWinThreshold * currentUser.BetAmount);
		}

		Root.UI.CurrentSlotMachineUI.WinAmount = m_totalWinnings;
	}

	private void UpdateWinUI()
	{
		if (Root.UI == null || Root.UI.CurrentSlotMachineUI == null)
			return;

		Root.Sound.Play(Sound.CreditsRollup);

		Root.UI.CurrentSlotMachineUI.UpdateCreditsManual(UserManager.Instance.User.Credits, 2.0f, false);
		Root.UI.CurrentSlotMachineUI.UpdateWinManual(m_totalWinnings, false);
	}

	private void OnExitMachine()
	{
		FinalizeExitBonus(m_totalWinnings, true);

		// This destroys the activated pickables and every background VFX spawned during this
		// bonus.
		foreach (TimedPickableItem item in m_spawnedPickables)
		{
			if (item != null && item.gameObject != null)
				Destroy(item.gameObject);
		}

		foreach (var vfx in m_spawnedVFX)
		{
			if (vfx != null)
				Destroy(vfx);
		}
	}

	private bool OnItemSelected(tk2dUIItem item)
	{
		TimedPickableItem pickable = item.GetComponentInParent<TimedPickableItem>();

		// Each selection consumes one reward from the shuffled queue.
		Engine.Resource reward = m_pickableRewards.Dequeue();
		UserManager.Instance.User.UpdateResource(reward);
		m_totalWinnings += reward.Count;

		UserManager.Instance.Save();

		// This turns the credits back into a multiplier. For example, 235 / 100 = 2.35.
		double multiplier = reward.Count / UserManager.Instance.User.BetAmount;

		pickable.ShowRewardVFX(multiplier);

		if (MultiplierTotalDisplay != null)
		{
			Holoville.HOTween.Sequence seq = new Holoville.HOTween.Sequence();

			// The count-up lasts 1 s unless MultiplierCountUpTime is positive. It is read inside
			// the callback, after MultiplierCountUpDelay has passed.
			float countUpTime = 1.0f;
			
			seq.AppendInterval(MultiplierCountUpDelay);
			seq.AppendCallback(() =>
			{
				if (MultiplierCountUpTime > 0.0f)
					countUpTime = MultiplierCountUpTime;

				MultiplierTotalDisplay.Increment(multiplier, true, countUpTime);
			});

			seq.Play();
		}

		return false;
	}

	private void OnBackgroundTouch(Vector3 transformedTouchPos)
	{
		// The VFX is parented to the touch field and placed at the touch position as its local
		// position.
		GameObject vfx = Util.InstantiateOnParent(BackgroundTouchVFX, BackgroundTouchField.transform);
		vfx.transform.localPosition = transformedTouchPos;

		m_spawnedVFX.Add(vfx);
	}

	private void OnEnable()
	{
		// Each time the object is enabled, the bet display is refreshed and the multiplier total
		// is reset to zero.
		if (BetAmountTarget != null)
			BetAmountTarget.SetAmount(UserManager.Instance.User.BetAmount);

		if (MultiplierTotalDisplay != null)
			MultiplierTotalDisplay.SetAmount(0);
	}
}
