/*
 * Runs one slot spin from start to finish. Spin first clears last spin's super symbols and spent
 * reel locks, then charges the user and chooses reel stops. A pending lock makes the spin a respin
 * that keeps those reels, and an outcome-first config picks the outcome first. It nudges the
 * stops, builds the grid and applies the grid features in a fixed order, then evaluates line,
 * jackpot and scatter wins, pays them and records stats, achievements and tournament scores.
 * Finally it updates the buffs and fills in the hints for the views. Reel locks and sticky symbols
 * live as buffs in the user's BuffManager, while this instance remembers the last stops, shifts
 * and losing stops between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
	/// <summary>
	/// Plays a slot config: draws weighted reel stops (or, for a SingleLineSlotConfig with outcome weights,
	/// the outcome first), applies the machine's features to the symbol grid, counts line and scatter wins,
	/// and charges and pays the user.
	/// </summary>
	public class SingleLineSlotMachine : ISlotMachine
	{
		/// <summary>
		/// Caps the retries in ChooseStops and LosingStops; once used up, ChooseStops falls back to
		/// plain weighted stops and LosingStops keeps its latest draw as is.
		/// </summary>
		private const int OutcomeAttempts = 200;

		/// <summary>
		/// Read only by EvaluateScatters, for the dynamic scatter value; it may be null, and then
		/// dynamic scatters pay nothing.
		/// </summary>
		private readonly CrossFeatureStateContainer featureState;
		/// <summary>
		/// Looked up by type through GetFeature; the constructor adds a BreakingChainsSlotFeature
		/// only when the config has chain layouts.
		/// </summary>
		private readonly List<object> features = new List<object>();
		/// <summary>
		/// The stops and shifts of this instance's previous Spin; respins copy the locked reels
		/// from them, and while they are null the locked reels draw fresh stops.
		/// </summary>
		private List<int> lastStops;
		private List<int> lastShifts;
		/// <summary>
		/// The stops of the last losing draw from LosingStops, so that the next loss can avoid
		/// showing the same reels again.
		/// </summary>
		private List<int> lastLossStops;

		public SlotConfig Config { get; private set; }

		public SingleLineSlotMachine(SlotConfig config, CrossFeatureStateContainer featureState)
		{
			Config = config;
			this.featureState = featureState;
			// Without this feature, BreakChains adds nothing to the result.
			if (config.ChainLayouts != null && config.ChainLayouts.Count > 0)
			{
				features.Add(new BreakingChainsSlotFeature(config.ChainLayouts));
			}
		}

		public List<Bet> GetBetsForLevel(int level)
		{
			return Config.GetBetsForLevel(level);
		}

		public string GetMachineIdentifier()
		{
			return Config.MachineCategory;
		}

		public string GetBetResourceName()
		{
			return Config.BetResource;
		}

		public T GetFeature<T>() where T : class
		{
			// Returns the first registered feature assignable to T, or null when there is none.
			return features.OfType<T>().FirstOrDefault();
		}

		/// <summary>
		/// Previews the given stops with no nudges, no grid features, no user and bet 1: nothing is
		/// charged or paid, and jackpot payouts score 0 and are left out.
		/// </summary>
		public Winning[] GetWinningsForStop(List<int> stops)
		{
			List<int> shifts = stops.Select(s => 0).ToList();
			return Evaluate(BuildGrid(stops, shifts), null, 1).ToArray();
		}

		public bool CanSpin(double bet, User user)
		{
			// A respin is still owed, and respins cost nothing, so it is allowed whatever the
			// balance.
			if (GetLockedReels(user).Any(b => b.TurnsRemaining > 0))
			{
				return true;
			}
			if (Config.BetResource == Payout.REWARD_CREDITS)
			{
				return user.Credits >= bet;
			}
			// Non-credit bet resources need one unit, the amount GetCost takes for each paid spin.
			return user.GetResource(Config.BetResource).Count >= 1;
		}

		public Spin Spin(double bet, User user, SpinOptions options)
		{
			// Null options play as a default spin.
			options = options ?? new SpinOptions();
			BuffManager buffs = user.BuffManager;

			var result = new SpinResult();
			var spin = new Spin { Result = result, BetAmount = bet, SpinOptions = options };

			// Drops this machine's super-symbol buffs from the previous spin and any reel locks
			// with no turns left. This must run before GetLockedReels, or a spent lock would turn
			// this spin into another respin.
			buffs.ActiveBuffs.RemoveAll(b => IsMine(b) && (b is SuperSymbolVisualBuff || b is SuperSymbolReplaceBuff
				|| (b is LockedReelBuff && ((LockedReelBuff)b).TurnsRemaining <= 0)));
			LockedReelBuff[] locked = GetLockedReels(user);
			bool respin = locked.Length > 0;

			// Adding the negative cost deducts it; free spins and respins add a zero amount.
			result.SpinCost = GetCost(bet, options, respin);
			user.UpdateResource(result.SpinCost);
			// Experience is earned only when credits were actually spent, so free spins, respins
			// and other bet resources give none.
			if (result.SpinCost.Name == Payout.REWARD_CREDITS && result.SpinCost.Count < 0)
			{
				user.Exp += user.GetExpRewardForSpin(bet, options.ExpMultiplier);
			}

			// Respins draw plain weighted stops with no outcome selection, then hold the locked
			// reels.
			List<int> stops = respin ? RespinStops(locked) : ChooseStops();
			List<int> shifts = Nudge(stops);
			// Nudge is drawn for every reel, so each locked reel takes back its previous shift and
			// shows exactly the column it showed before.
			if (respin && lastShifts != null)
			{
				foreach (LockedReelBuff buff in locked)
				{
					shifts[buff.ReelIndex] = lastShifts[buff.ReelIndex];
				}
			}
			// FinalPositions holds the stops before nudging; the views get the shifts separately.
			result.FinalPositions = stops;
			result.PositionShifts = shifts;

			// The order matters because each feature overwrites cells left by the earlier ones: a
			// sticky symbol covers a mystery reveal, a super symbol covers both, and the wild
			// burst skips cells that are already wild.
			MachineSymbols grid = BuildGrid(stops, shifts);
			ApplySuperStack(grid, stops, shifts, result);
			ApplyMystery(grid, result);
			ApplyStickySymbols(grid, buffs);
			ApplySuperSymbols(grid, buffs);
			ApplyWildBurst(grid, result);
			result.MachineSymbols = grid;
			// Counts hits on the final grid, after every feature has been applied.
			CountHits(grid);

			result.Winnings = Evaluate(grid, user, bet);
			// The free-spin multiplier scales every winning, jackpots and scatters included,
			// before any award is worked out.
			double multiplier = buffs.GetFreeSpinMultiplier(Config.Name);
			foreach (Winning winning in result.Winnings)
			{
				winning.Multiplier *= multiplier;
			}
			// Paid before TrackSpin, which reads the awarded credits for stats and tournaments.
			PayWinnings(spin, user);

			TrackSpin(spin, user);
			// The buff updates read the final grid, so wilds placed by features can stick or
			// trigger reel locks.
			UpdateStickySymbols(grid, buffs, stops, shifts);
			UpdateLockedReels(grid, buffs, locked, result);
			BreakChains(result);
			result.AnticipationResults = GetAnticipation(grid);
			result.HypeHint = GetHypeHint(grid, result);
			result.FlushVFXResults = GetFlushResults(grid);

			// Saved last; GetWinningsForStop and the outcome checks never touch these fields.
			lastStops = stops;
			lastShifts = shifts;
			return spin;
		}

		/// <summary>Counts the spin: "&lt;Name&gt;_SpinCount" for paid spins, "&lt;Name&gt;_BonusWins" for a bonus won, and the session stats.</summary>
		private void TrackSpin(Spin spin, User user)
		{
			// Credits actually spent, as a positive number; free spins, respins and non-credit
			// bets count 0 and so add no SpinCount.
			double paid = spin.Result.SpinCost.Name == Payout.REWARD_CREDITS ? -spin.Result.SpinCost.Count : 0;
			if (paid > 0)
			{
				user.UpdateResource(new Resource { Name = Config.Name + "_SpinCount", Count = 1 });
			}
			// Adds at most one bonus win per spin, however many bonus winnings it has.
			if (spin.Result.Winnings.Any(w => w.Payout.IsBonus))
			{
				user.UpdateResource(new Resource { Name = Config.Name + "_BonusWins", Count = 1 });
			}
			CompleteAchievements(user);
			// The spin counts as featured only while the user's "isFeatured" resource is exactly
			// 1.
			user.Stats.TrackSpin(Config.Name, paid, spin.GetCreditsAwarded(), user.GetResource("isFeatured").Count == 1);

			// The running ghost tournament of the bet's range scores the spin (bonus views record their own totals).
			if (user.TournamentCollection.Tournaments.Count == 0)
			{
				return;
			}
			string tournament = TournamentManger.GenerateTournamentName();
			if (user.HasTournamentStarted(tournament) && !user.HasTournamantExpired(tournament))
			{
				double win = spin.GetCreditsAwarded();
				// The spin is a big win when it pays at least BigWinThreshold times the bet: with
				// threshold 10 and bet 100, a win of 1000 qualifies.
				user.RecordSpin(tournament, paid, win, win >= Config.BigWinThreshold * spin.BetAmount);
			}
		}

		/// <summary>
		/// Completes the trials of the open groups (a group opens once every earlier one is complete) whose count is
		/// reached: "AchievementComplete_&lt;Name&gt;" is written once with its credits, and the group's reward with its last trial.
		/// </summary>
		private static void CompleteAchievements(User user)
		{
			GameConfig config = GameConfig.Instance;
			// Groups are visited in ascending key order, and the return below stops at the first
			// group that stays incomplete. So with groups 1 and 2, group 2 is not checked while
			// any trial of group 1 is open, even if its counts are reached.
			foreach (var group in config.Achievements.GroupBy(a => a.Group).OrderBy(g => g.Key))
			{
				// Only trials without a completion key are checked; the key's presence, not its
				// value, marks a trial as done, so each pays its credits once.
				foreach (Config.Achievement achievement in group.Where(a => !user.Resources.ContainsKey(a.GetCompletionKey())))
				{
					if (user.GetResource(achievement.GetResourceKey()).Count >= achievement.Count)
					{
						user.SetResource(achievement.GetCompletionKey(), 1);
						user.Credits += achievement.CreditReward;
						// This holds only when the trial just completed was the group's last open
						// one, so the group reward is paid once.
						if (group.All(a => user.Resources.ContainsKey(a.GetCompletionKey())))
						{
							// Sums every reward of the current variant listed for this group; a
							// group with no listed reward adds 0.
							user.Credits += config.AchievementGroupRewardVariants.Current.Where(r => r.Group == group.Key).Sum(r => r.CreditReward);
						}
					}
				}
				if (!group.All(a => user.Resources.ContainsKey(a.GetCompletionKey())))
				{
					return;
				}
			}
		}

		private Resource GetCost(double bet, SpinOptions options, bool respin)
		{
			// Free spins and respins charge nothing, in the bet resource's own name.
			if (options.FreeSpin || respin)
			{
				return new Resource { Name = Config.BetResource, Count = 0 };
			}
			if (Config.BetResource == Payout.REWARD_CREDITS)
			{
				return new Resource { Name = Payout.REWARD_CREDITS, Count = -bet };
			}
			// A non-credit machine takes one unit whatever the bet is.
			return new Resource { Name = Config.BetResource, Count = -1 };
		}

		private LockedReelBuff[] GetLockedReels(User user)
		{
			// Keeps locks bound to this instance or to no instance at all; locks created by
			// another instance of the same machine are left out.
			return user.BuffManager.GetLockedReels(Config.Name, Config.MachineType).Where(b => b.Machine == null || b.Machine == this).ToArray();
		}

		private bool IsMine(Buff buff)
		{
			// Both the machine name and the bet resource must match, so one machine played with
			// two bet resources keeps separate buffs.
			return buff.MachineName == Config.Name && buff.BetResource == Config.BetResource;
		}

		#region Stops and grid

		private List<int> WeightedStops()
		{
			// Draws one independent weighted stop per strip in Layout.
			return Config.Layout.Select(reel => reel.PickStop()).ToList();
		}

		private List<int> RespinStops(LockedReelBuff[] locked)
		{
			List<int> stops = WeightedStops();
			if (lastStops != null)
			{
				foreach (LockedReelBuff buff in locked)
				{
					stops[buff.ReelIndex] = lastStops[buff.ReelIndex];
				}
			}
			return stops;
		}

		/// <summary>Outcome-first configs draw the outcome, then find stops that show it.</summary>
		private List<int> ChooseStops()
		{
			var single = Config as SingleLineSlotConfig;
			// Configs without outcome weights in the current variant spin the plain weighted
			// strips.
			if (single == null || single.PayoutConfigs.Current == null || single.PayoutConfigs.Current.Count == 0)
			{
				return WeightedStops();
			}

			List<PayoutConfig> outcomes = single.PayoutConfigs.Current;
			double lossWeight = single.LossConfigVariants.Current == null ? 0 : single.LossConfigVariants.Current.Weight;
			var weights = outcomes.Select(o => o.Weight).ToList();
			// The loss weight goes last, so index outcomes.Count means a loss: with outcome
			// weights 3 and 1 and loss weight 6, pick 2 comes up 60% of the time.
			weights.Add(lossWeight);
			int pick = SlotRandom.PickWeighted(weights, w => w);

			// A negative pick is also played as a loss.
			if (pick < 0 || pick == outcomes.Count)
			{
				return LosingStops(single);
			}

			// An outcome key that matches no payout falls through to plain weighted stops.
			Payout payout = Config.Payouts.FirstOrDefault(p => p.Key == outcomes[pick].Key);
			if (payout != null)
			{
				for (int attempt = 0; attempt < OutcomeAttempts; attempt++)
				{
					List<int> stops = StopsShowing(payout);
					List<Winning> wins = Evaluate(BuildGrid(stops, stops.Select(s => 0).ToList()), null, 1);
					// The grid only has to contain the chosen win; other wins may show with it.
					if (wins.Any(w => w.Payout.Key == payout.Key))
					{
						return stops;
					}
				}
			}
			return WeightedStops();
		}

		private List<int> LosingStops(SingleLineSlotConfig config)
		{
			List<int> stops = WeightedStops();
			for (int attempt = 0; attempt < OutcomeAttempts; attempt++)
			{
				bool repeat = lastLossStops != null && stops.SequenceEqual(lastLossStops);
				// With no user, jackpot payouts never count as wins here, so a "losing" grid may
				// still show a jackpot line.
				if (Evaluate(BuildGrid(stops, stops.Select(s => 0).ToList()), null, 1).Count == 0
					&& (config.AllowDuplicateResultsForLosses || !repeat))
				{
					break;
				}
				stops = WeightedStops();
			}
			// Stored even when every attempt failed, so the next loss compares against what was
			// actually shown.
			lastLossStops = stops;
			return stops;
		}

		/// <summary>Stops that put the payout's symbol where the payout counts it (line 0 for line payouts).</summary>
		private List<int> StopsShowing(Payout payout)
		{
			// Starts from random stops and rewrites only the reels the payout needs; the rest stay
			// random.
			List<int> stops = WeightedStops();
			Symbol symbol = payout.Symbol;
			if (symbol == null)
			{
				return stops;
			}

			int rows = Config.VisibleSymbolsPerReel;
			// Line payouts are aimed at payline 0; with no paylines, the middle row is used
			// instead (row 1 of 3).
			List<int> lineRows = Config.Paylines.Count > 0 ? Config.Paylines[0].Rows : null;
			IEnumerable<int> reels;
			if (payout is OrderedLinePayout)
			{
				// Ordered lines need the symbol on the first Count reels, counted from reel 0.
				reels = Enumerable.Range(0, Math.Min(payout.Count, Config.ReelCount));
			}
			else
			{
				// Other payouts use Count reels taken in random order.
				reels = Enumerable.Range(0, Config.ReelCount).OrderBy(r => SlotRandom.NextDouble()).Take(payout.Count);
			}

			foreach (int reel in reels)
			{
				WeightedReelLayout strip = Config.Layout[reel];
				// Line payouts need the symbol in the line's own row; scatter-type payouts may
				// land in any row.
				int row = payout is OrderedLinePayout || payout is UnorderedLinePayout
					? (lineRows != null && reel < lineRows.Count ? lineRows[reel] : rows / 2)
					: SlotRandom.Next(rows);
				var candidates = new List<int>();
				for (int stop = 0; stop < strip.Count; stop++)
				{
					// With zero shift, BuildGrid shows strip[stop + row] at that row, so each stop
					// listed here places the symbol exactly there.
					Symbol shown = strip[Wrap(stop + row, strip.Count)].Symbol;
					if (shown.Name == symbol.Name)
					{
						candidates.Add(stop);
					}
				}
				// A strip without the symbol keeps its random stop, and the retry loop in
				// ChooseStops handles the miss.
				if (candidates.Count > 0)
				{
					stops[reel] = candidates[SlotRandom.Next(candidates.Count)];
				}
			}
			return stops;
		}

		/// <summary>A reel slides one stop when a nudge symbol sits just off the centre line.</summary>
		private List<int> Nudge(List<int> stops)
		{
			var shifts = stops.Select(s => 0).ToList();
			if (Config.NudgeSymbols == null || Config.NudgeSymbols.Count == 0)
			{
				return shifts;
			}

			// With 3 visible rows the centre is row 1.
			int centre = Config.VisibleSymbolsPerReel / 2;
			for (int reel = 0; reel < stops.Count; reel++)
			{
				WeightedReelLayout strip = Config.Layout[reel];
				// Reels already showing a nudge symbol on the centre, and reels that fail the
				// chance roll, keep shift 0.
				if (Config.NudgeSymbols.Contains(strip[Wrap(stops[reel] + centre, strip.Count)].Symbol.Name)
					|| !SlotRandom.Chance(Config.NudgeChance))
				{
					continue;
				}
				// BuildGrid adds the shift, so -1 brings the symbol above the centre down onto it
				// and +1 brings the one below up; when both qualify, the one above wins.
				if (Config.NudgeSymbols.Contains(strip[Wrap(stops[reel] + centre - 1, strip.Count)].Symbol.Name))
				{
					shifts[reel] = -1;
				}
				else if (Config.NudgeSymbols.Contains(strip[Wrap(stops[reel] + centre + 1, strip.Count)].Symbol.Name))
				{
					shifts[reel] = 1;
				}
			}
			return shifts;
		}

		private MachineSymbols BuildGrid(List<int> stops, List<int> shifts)
		{
			var grid = new MachineSymbols();
			for (int reel = 0; reel < Config.ReelCount; reel++)
			{
				WeightedReelLayout strip = Config.Layout[reel];
				var column = new ReelSymbols();
				for (int row = 0; row < Config.VisibleSymbolsPerReel; row++)
				{
					WeightedSymbol stop = strip[Wrap(stops[reel] + shifts[reel] + row, strip.Count)];
					// The config's symbol found by name takes priority, and the strip's own symbol
					// object is used only when the name is not found.
					column.Add(Config.FindSymbol(stop.SymbolName) ?? stop.Symbol);
				}
				grid.Add(column);
			}
			return grid;
		}

		private static int Wrap(int index, int count)
		{
			// Unlike a bare %, this gives a valid index for negative input: Wrap(-1, 20) = 19 and
			// Wrap(21, 20) = 1. A nudge of -1 at stop 0 relies on this.
			return ((index % count) + count) % count;
		}

		private bool IsDisabled(int reel, int row)
		{
			// Only payline 0's DisabledMask counts; scatters, wild bursts, anticipation and
			// flushes all use it, and with no paylines no cell is disabled.
			return Config.Paylines.Count > 0 && Config.Paylines[0].DisabledMask.IsSet(reel, row);
		}

		#endregion

		#region Features on the grid

		/// <summary>The "SuperStack" stops of the strips all show one symbol, drawn from MechanicWeights[0].</summary>
		private void ApplySuperStack(MachineSymbols grid, List<int> stops, List<int> shifts, SpinResult result)
		{
			// Marker cells are read from the strips under the stops and shifts, not from the grid,
			// so every feature sees them the same way.
			var cells = new List<Point2>();
			for (int reel = 0; reel < grid.Count; reel++)
			{
				for (int row = 0; row < grid[reel].Count; row++)
				{
					if (IsSuperStackCell(stops, shifts, reel, row))
					{
						cells.Add(new Point2(reel, row));
					}
				}
			}
			if (cells.Count == 0 || Config.MechanicWeights == null || Config.MechanicWeights.Count == 0)
			{
				return;
			}

			// Only the first weight list is used; a negative pick falls back to its first entry.
			List<WeightedSymbol> weights = Config.MechanicWeights[0];
			int pick = SlotRandom.PickWeighted(weights, w => w.Weight);
			Symbol symbol = weights[Math.Max(0, pick)].Symbol;
			foreach (Point2 cell in cells)
			{
				grid[cell.x][cell.y] = symbol;
			}
			result.DisplayMechanics.Add(new SuperStackDisplayMechanic { Symbol = symbol });
		}

		private void ApplyMystery(MachineSymbols grid, SpinResult result)
		{
			var single = Config as SingleLineSlotConfig;
			if (single == null || single.MysterySymbolConfigs == null || single.MysterySymbolConfigs.Count == 0)
			{
				return;
			}

			// Only the first mystery config applies.
			MysterySymbolConfig mystery = single.MysterySymbolConfigs[0];
			int centre = Config.VisibleSymbolsPerReel / 2;
			// A mystery symbol counts only on the centre line; anywhere else it is neither checked
			// nor replaced.
			if (!grid.Any(reel => reel[centre].Name == mystery.Symbol) || mystery.Substitutes.Count == 0)
			{
				return;
			}

			// Weights are matched to substitutes by index only when both lists are the same
			// length; otherwise every substitute has weight 1. IndexOf returns the first match, so
			// a repeated substitute name takes its first weight.
			int pick = SlotRandom.PickWeighted(mystery.Substitutes,
				s => mystery.Weights != null && mystery.Weights.Count == mystery.Substitutes.Count ? mystery.Weights[mystery.Substitutes.IndexOf(s)] : 1);
			// A substitute name the config can't find leaves the mystery symbols in place.
			Symbol revealed = Config.FindSymbol(mystery.Substitutes[Math.Max(0, pick)]);
			var actual = new List<Symbol>();
			foreach (ReelSymbols reel in grid)
			{
				if (reel[centre].Name == mystery.Symbol && revealed != null)
				{
					reel[centre] = revealed;
				}
				// ActualResults holds one entry per reel: the centre symbol after the reveal.
				actual.Add(reel[centre]);
			}
			result.MysteryReveal = new MysteryRevealResult { ActualResults = actual };
		}

		private void ApplyStickySymbols(MachineSymbols grid, BuffManager buffs)
		{
			foreach (StickySymbolBuff sticky in buffs.ActiveBuffs.OfType<StickySymbolBuff>().ToList())
			{
				// The bounds check skips buffs whose cell lies outside this grid's reels or rows.
				if (IsMine(sticky) && !(sticky is SuperSymbolReplaceBuff) && sticky.X < grid.Count && sticky.Y < grid[sticky.X].Count)
				{
					grid[sticky.X][sticky.Y] = sticky.StuckSymbol;
				}
			}
		}

		private void ApplySuperSymbols(MachineSymbols grid, BuffManager buffs)
		{
			if (Config.SuperSymbols == null)
			{
				return;
			}

			foreach (SuperSymbol superSymbol in Config.SuperSymbols)
			{
				// The configs roll in order, and the first one that lands and fits is placed and
				// ends the method, so a spin shows at most one super symbol.
				if (!SlotRandom.Chance(superSymbol.Chance))
				{
					continue;
				}

				// x indexes ReelWeights and is also the leftmost reel; y, drawn from that entry,
				// is the top row.
				int x = SlotRandom.PickWeighted(superSymbol.ReelWeights, r => r.GetTotalStops());
				// The square has to fit: with Size 2, 5 reels and 3 rows, x can be at most 3 and y
				// at most 1.
				if (x < 0 || x + superSymbol.Size > Config.ReelCount)
				{
					continue;
				}
				int y = superSymbol.ReelWeights[x].PickStop();
				if (y + superSymbol.Size > Config.VisibleSymbolsPerReel)
				{
					continue;
				}

				// The visual buff and the per-cell replace buffs carry the placement to the views;
				// the next Spin removes them all at its start.
				buffs.ActiveBuffs.Add(new SuperSymbolVisualBuff
				{
					MachineName = Config.Name,
					MachineType = Config.MachineType,
					BetResource = Config.BetResource,
					X = x,
					Y = y,
					Size = superSymbol.Size,
					SuperSymbol = superSymbol.Symbol,
				});
				for (int reel = x; reel < x + superSymbol.Size; reel++)
				{
					for (int row = y; row < y + superSymbol.Size; row++)
					{
						// Each covered cell is evaluated as PaysAs, not as the displayed super
						// symbol.
						grid[reel][row] = superSymbol.PaysAs;
						buffs.ActiveBuffs.Add(new SuperSymbolReplaceBuff
						{
							MachineName = Config.Name,
							MachineType = Config.MachineType,
							BetResource = Config.BetResource,
							StuckSymbol = superSymbol.PaysAs,
							X = reel,
							Y = row,
						});
					}
				}
				return;
			}
		}

		private void ApplyWildBurst(MachineSymbols grid, SpinResult result)
		{
			WildBurstConfig burst = Config.WildBurst;
			if (burst == null || burst.Symbol == null || !SlotRandom.Chance(burst.Chance))
			{
				return;
			}

			var cells = new List<Point2>();
			for (int reel = 0; reel < grid.Count; reel++)
			{
				for (int row = 0; row < grid[reel].Count; row++)
				{
					// Only enabled cells that are not already wild can take a burst wild.
					if (!IsDisabled(reel, row) && !grid[reel][row].IsWild())
					{
						cells.Add(new Point2(reel, row));
					}
				}
			}

			// The upper bound of Next is exclusive, hence the +1: MinWilds 2 and MaxWilds 4 give 2
			// to 4 wilds, never more than the free cells.
			int count = Math.Min(cells.Count, SlotRandom.Next(burst.MinWilds, burst.MaxWilds + 1));
			// Shuffles the free cells with random keys and takes the first count of them.
			List<Point2> chosen = cells.OrderBy(c => SlotRandom.NextDouble()).Take(count).ToList();
			foreach (Point2 cell in chosen)
			{
				grid[cell.x][cell.y] = burst.Symbol;
			}
			result.DisplayMechanics.Add(new WildBurstDisplayMechanic { WildSymbol = burst.Symbol, WildPositions = chosen });
		}

		private void CountHits(MachineSymbols grid)
		{
			// The counts live on the config's symbols and cover only the latest grid; a symbol
			// object shown in three cells gains 3.
			Config.ResetSymbolHitCounts();
			foreach (ReelSymbols reel in grid)
			{
				foreach (Symbol symbol in reel)
				{
					symbol.HitCount++;
				}
			}
		}

		#endregion

		#region Evaluation

		private List<Winning> Evaluate(MachineSymbols grid, User user, double bet)
		{
			var winnings = new List<Winning>();
			// With no payouts, only the paylines are walked, and nothing wins.
			List<Payout> payouts = Config.Payouts ?? new List<Payout>();
			// the views show one progressive jackpot per spin: the highest tier won on any line
			WinningProgressiveJackpot jackpotWin = null;

			foreach (Payline payline in Config.Paylines)
			{
				// For each payline only the best credit line pays; non-credit line wins are all
				// kept, and jackpots are gathered apart from lines.
				WinningLine best = null;
				double bestValue = 0;
				foreach (Payout payout in payouts)
				{
					if (!(payout is OrderedLinePayout || payout is UnorderedLinePayout))
					{
						continue;
					}

					List<SymbolWithPosition> cells = payout is OrderedLinePayout
						? MatchOrdered(payout, payline, grid)
						: MatchUnordered(payout, payline, grid);
					if (cells == null)
					{
						continue;
					}

					// Multiplies only wilds standing in for another symbol that have a positive
					// multiplier: wilds x2 and x3 on one line give 6.
					double wildMultiplier = 1;
					foreach (SymbolWithPosition cell in cells)
					{
						if (cell.Symbol.IsWild() && cell.Symbol.Name != payout.SymbolName && cell.Symbol.WildMultiplier > 0)
						{
							wildMultiplier *= cell.Symbol.WildMultiplier;
						}
					}

					// Jackpot payouts never become line wins, even when the jackpot does not
					// qualify.
					if (!string.IsNullOrEmpty(payout.JackpotTier))
					{
						double jackpot = GetQualifiedJackpot(payout, user, bet);
						// Keeps the hit with the highest Count across all paylines; on a tie, the
						// earliest hit stays.
						if (jackpot > 0 && (jackpotWin == null || payout.Count > jackpotWin.Payout.Count))
						{
							jackpotWin = new WinningProgressiveJackpot
							{
								Payout = payout.CopyWithAmount(jackpot, true),
								JackPotTier = payout.JackpotTier,
								Payline = payline,
								Symbols = cells,
							};
						}
						continue;
					}

					var line = new WinningLine { Payout = payout, Payline = payline, Symbols = cells, Multiplier = wildMultiplier };
					if (!payout.IsCredits)
					{
						winnings.Add(line);
						continue;
					}

					// With a wild x2, a 3-of-a-kind paying 10 scores 20 and beats a 4-of-a-kind
					// paying 15; equal scores go to the longer payout.
					double value = payout.Amount * wildMultiplier;
					if (best == null || value > bestValue || (value == bestValue && payout.Count > best.Payout.Count))
					{
						best = line;
						bestValue = value;
					}
				}

				if (best != null)
				{
					winnings.Add(best);
				}
			}

			if (jackpotWin != null)
			{
				winnings.Add(jackpotWin);
			}

			EvaluateScatters(grid, payouts, winnings);
			return winnings;
		}

		private bool Matches(Symbol shown, Payout payout)
		{
			// A wild payout matches wilds by name here.
			if (shown.Name == payout.SymbolName)
			{
				return true;
			}
			Symbol wanted = payout.Symbol;
			// A wild stands in only for a symbol that allows substitution.
			return shown.IsWild() && wanted != null && wanted.CanBeSubstituted();
		}

		private List<SymbolWithPosition> MatchOrdered(Payout payout, Payline payline, MachineSymbols grid)
		{
			var cells = new List<SymbolWithPosition>();
			// Walks from reel 0 along the line and stops at the first disabled or non-matching
			// cell, or once Count cells match.
			for (int reel = 0; reel < grid.Count && reel < payline.Rows.Count && cells.Count < payout.Count; reel++)
			{
				int row = payline.Rows[reel];
				Symbol shown = grid[reel][row];
				if (payline.DisabledMask.IsSet(reel, row) || !Matches(shown, payout))
				{
					break;
				}
				cells.Add(new SymbolWithPosition(shown, reel, row));
			}
			// At least one cell must be the payout's own symbol: W W Cherry pays three cherries,
			// but W W W does not.
			bool hasSymbol = cells.Any(c => c.Symbol.Name == payout.SymbolName);
			return cells.Count >= payout.Count && hasSymbol ? cells : null;
		}

		private List<SymbolWithPosition> MatchUnordered(Payout payout, Payline payline, MachineSymbols grid)
		{
			var cells = new List<SymbolWithPosition>();
			// Matches anywhere on the line, by exact name only, with no wilds; all matching cells
			// are returned, even more than Count.
			for (int reel = 0; reel < grid.Count && reel < payline.Rows.Count; reel++)
			{
				int row = payline.Rows[reel];
				Symbol shown = grid[reel][row];
				if (!payline.DisabledMask.IsSet(reel, row) && shown.Name == payout.SymbolName)
				{
					cells.Add(new SymbolWithPosition(shown, reel, row));
				}
			}
			return cells.Count >= payout.Count ? cells : null;
		}

		private void EvaluateScatters(MachineSymbols grid, List<Payout> payouts, List<Winning> winnings)
		{
			// Payouts of one type, symbol and reward type form a group and pay at most once per
			// spin.
			var groups = payouts.Where(p => p.Type == Payout.TYPE_SCATTER || p.Type == Payout.TYPE_INDEPENDANT_SCATTER)
				.GroupBy(p => p.Type + "|" + p.SymbolName + "|" + p.RewardType);
			foreach (var group in groups)
			{
				Payout first = group.First();
				var cells = new List<SymbolWithPosition>();
				for (int reel = 0; reel < grid.Count; reel++)
				{
					for (int row = 0; row < grid[reel].Count; row++)
					{
						// Counts every enabled cell in the grid, so two on one reel count as two.
						if (grid[reel][row].Name == first.SymbolName && !IsDisabled(reel, row))
						{
							cells.Add(new SymbolWithPosition(grid[reel][row], reel, row));
						}
					}
				}

				// The highest tier reached wins: with tiers 3 and 5, four symbols pay the 3 tier.
				Payout payout = group.Where(p => cells.Count >= p.Count).OrderByDescending(p => p.Count).FirstOrDefault();
				if (payout == null)
				{
					continue;
				}

				if (payout.Type == Payout.TYPE_SCATTER)
				{
					winnings.Add(new WinningScatter { Payout = payout, Symbols = cells });
					continue;
				}

				// A dynamic scatter pays the value held in the shared feature state, and is
				// skipped when that value is missing or not positive.
				if (payout.DynamicScatter)
				{
					DynamicScatterCFState state = featureState == null ? null : featureState.GetState<DynamicScatterCFState>();
					if (state == null || state.ScatterValue <= 0)
					{
						continue;
					}
					payout = payout.CopyWithAmount(state.ScatterValue, false);
				}
				// Pays once per symbol: four symbols multiply the payout by 4.
				winnings.Add(new WinningIndependantScatter { Payout = payout, Symbols = cells, Multiplier = cells.Count });
			}
		}

		private double GetQualifiedJackpot(Payout payout, User user, double bet)
		{
			// Previews and outcome checks pass no user, so no jackpot qualifies there.
			if (user == null)
			{
				return 0;
			}
			ProgressiveJackpotConfig jackpotConfig = GameConfig.Instance.GetProgressiveConfigForMachine(Config.Name);
			// No progressive config for this machine, or a bet under its MinBet, means no jackpot.
			if (jackpotConfig == null || bet < jackpotConfig.MinBet)
			{
				return 0;
			}
			return user.GetJackpot(Config.Name, payout.JackpotTier, 0);
		}

		/// <summary>Pays every winning into the user; replays pay the spin's credits again.</summary>
		private void PayWinnings(Spin spin, User user)
		{
			SpinResult result = spin.Result;
			foreach (Winning winning in result.Winnings)
			{
				// Replay winnings raise ReplayCount by their Amount and get no Award of their own.
				if (winning.Payout.RewardType == Payout.REWARD_REPLAY)
				{
					result.ReplayCount += winning.Payout.Amount;
					continue;
				}
				winning.Award = winning.Payout.GetScaledPayout(spin.BetAmount, user, winning.Multiplier, spin.SpinOptions);
			}

			// Runs as a second pass because ReplayCount is only complete after the first pass.
			foreach (Winning winning in result.Winnings)
			{
				if (winning.Award == null)
				{
					continue;
				}
				if (winning.Award.Name == Payout.REWARD_CREDITS && !(winning is WinningProgressiveJackpot))
				{
					// Credits are multiplied in place, jackpots excepted: one replay turns an
					// award of 50 into 100, and the award itself then shows 100.
					winning.Award.Count *= 1 + result.ReplayCount;
				}
				user.UpdateResource(new Resource { Name = winning.Award.Name, Count = winning.Award.Count });
			}
		}

		#endregion

		#region Buffs and results after the win

		/// <summary>"Wilds", "MultiStickyRespin": wilds stay; "SuperStack": super-stack symbols stay.</summary>
		private void UpdateStickySymbols(MachineSymbols grid, BuffManager buffs, List<int> stops, List<int> shifts)
		{
			string pattern = Config.StickyPattern;
			if (pattern != "Wilds" && pattern != "MultiStickyRespin" && pattern != "SuperStack")
			{
				return;
			}

			for (int reel = 0; reel < grid.Count; reel++)
			{
				for (int row = 0; row < grid[reel].Count; row++)
				{
					Symbol symbol = grid[reel][row];
					// "SuperStack" checks the strip markers; the other patterns stick every wild
					// on the final grid, burst and super-symbol cells included.
					bool sticks = pattern == "SuperStack" ? IsSuperStackCell(stops, shifts, reel, row) : symbol.IsWild();
					// A cell already holding one of this machine's sticky buffs gets no second
					// buff.
					if (!sticks || buffs.ActiveBuffs.OfType<StickySymbolBuff>().Any(b => IsMine(b) && b.X == reel && b.Y == row))
					{
						continue;
					}

					StickySymbolBuff buff = pattern == "SuperStack" ? new SuperStackSymbolBuff() : new StickySymbolBuff();
					buff.MachineName = Config.Name;
					buff.MachineType = Config.MachineType;
					buff.BetResource = Config.BetResource;
					buff.StuckSymbol = symbol;
					buff.X = reel;
					buff.Y = row;
					buffs.ActiveBuffs.Add(buff);
				}
			}
		}

		private bool IsSuperStackCell(List<int> stops, List<int> shifts, int reel, int row)
		{
			WeightedReelLayout strip = Config.Layout[reel];
			// Reads the strip, not the grid, so a marker cell counts even after a feature has
			// overwritten it.
			return strip[Wrap(stops[reel] + shifts[reel] + row, strip.Count)].SymbolName == SlotConfig.SUPER_STACK_SYMBOL;
		}

		/// <summary>
		/// "ReelRespin": a reel showing the respin symbol on the centre line locks while the others respin
		/// RespinCount times; each spin uses up a turn.
		/// </summary>
		private void UpdateLockedReels(MachineSymbols grid, BuffManager buffs, LockedReelBuff[] locked, SpinResult result)
		{
			// New locks form only when no lock is active, so a respin never starts another round
			// of locks.
			if (locked.Length == 0 && Config.StickyPattern == "ReelRespin")
			{
				int centre = Config.VisibleSymbolsPerReel / 2;
				var reels = new List<int>();
				for (int reel = 0; reel < grid.Count; reel++)
				{
					Symbol symbol = grid[reel][centre];
					// With no RespinSymbol set, any wild on the centre line locks its reel.
					if (string.IsNullOrEmpty(Config.RespinSymbol) ? symbol.IsWild() : symbol.Name == Config.RespinSymbol)
					{
						reels.Add(reel);
					}
				}

				// At least one reel has to lock and at least one has to stay free to spin, and
				// RespinCount must be positive.
				if (reels.Count > 0 && reels.Count < grid.Count && Config.RespinCount > 0)
				{
					var created = new List<LockedReelBuff>();
					foreach (int reel in reels)
					{
						created.Add(new LockedReelBuff
						{
							Machine = this,
							MachineName = Config.Name,
							MachineType = Config.MachineType,
							BetResource = Config.BetResource,
							ReelIndex = reel,
							TotalTurns = Config.RespinCount + 1,
							TurnsRemaining = Config.RespinCount + 1,
						});
					}
					buffs.ActiveBuffs.AddRange(created);
					// The new locks go through the countdown below on this same spin.
					locked = created.ToArray();
				}
			}

			foreach (LockedReelBuff buff in locked)
			{
				buff.TurnsRemaining--;
				// The spin that spends the last turn is marked, and the next Spin removes the
				// spent locks.
				if (buff.TurnsRemaining <= 0)
				{
					result.IsLockedReelsLastSpin = true;
				}
			}
		}

		private void BreakChains(SpinResult result)
		{
			var chains = GetFeature<BreakingChainsSlotFeature>();
			if (chains == null)
			{
				return;
			}

			var cells = new List<Point2>();
			foreach (Winning winning in result.Winnings)
			{
				// Only WinningLine and WinningScatter winnings give cells to break.
				List<SymbolWithPosition> symbols = winning is WinningLine ? ((WinningLine)winning).Symbols
					: winning is WinningScatter ? ((WinningScatter)winning).Symbols : null;
				if (symbols != null)
				{
					cells.AddRange(symbols.Select(s => new Point2(s.x, s.y)));
				}
			}
			// The chain result is added even when no cell won.
			result.DisplayMechanics.Add(chains.BreakChains(cells));
		}

		/// <summary>Once MinCount teasing symbols landed, the reels after that one slow down.</summary>
		private AnticipationResults GetAnticipation(MachineSymbols grid)
		{
			var anticipation = new AnticipationResults();
			AnticipationConfig config = Config.Anticipation;
			if (config == null || config.Symbols.Count == 0)
			{
				return anticipation;
			}

			// The earliest trigger over all teasing symbols wins, and every reel from it to the
			// last anticipates.
			int firstReel = int.MaxValue;
			foreach (string name in config.Symbols)
			{
				int landed = 0;
				for (int reel = 0; reel < grid.Count; reel++)
				{
					for (int row = 0; row < grid[reel].Count; row++)
					{
						if (grid[reel][row].Name == name && !IsDisabled(reel, row))
						{
							landed++;
							// Positions pile up for every teasing symbol, even for those that
							// never reach MinCount; they are cleared only when no symbol triggers.
							anticipation.Symbols.Add(new Point2(reel, row));
						}
					}
					// Counting reel by reel: with MinCount 2, scatters on reels 0 and 2 of 5 make
					// reels 3 and 4 anticipate. Reaching the count on the last reel triggers
					// nothing.
					if (landed >= config.MinCount && reel < grid.Count - 1)
					{
						firstReel = Math.Min(firstReel, reel + 1);
						break;
					}
				}
			}

			if (firstReel == int.MaxValue)
			{
				anticipation.Symbols.Clear();
				return anticipation;
			}

			for (int reel = firstReel; reel < grid.Count; reel++)
			{
				anticipation.Reels.Add(reel);
			}
			anticipation.HitSound = config.HitSound;
			return anticipation;
		}

		/// <summary>A win offers the win hype; a scatter or bonus one symbol short offers the near-hit hype.</summary>
		private HypeHint GetHypeHint(MachineSymbols grid, SpinResult result)
		{
			HypeConfig hype = Config.Hype;
			if (hype == null)
			{
				return null;
			}

			// The largest credit award picks the win hype.
			Winning best = result.Winnings.Where(w => w.Award != null && w.Award.Name == Payout.REWARD_CREDITS)
				.OrderByDescending(w => w.Award.Count).FirstOrDefault();
			if (best != null)
			{
				return new HypeHint { ChanceMap = hype.Win, Payout = best.Payout };
			}

			// Otherwise the first bonus or non-credit scatter that is one reel short gives the
			// near-hit hype.
			foreach (Payout payout in Config.Payouts.Where(p => p.Type == Payout.TYPE_SCATTER && (p.IsBonus || !p.IsCredits)))
			{
				var reelsWith = new List<int>();
				for (int reel = 0; reel < grid.Count; reel++)
				{
					// Reels are counted once, however many cells on them show the symbol.
					if (grid[reel].Any(s => s.Name == payout.SymbolName))
					{
						reelsWith.Add(reel);
					}
				}
				// The symbol must be on exactly Count - 1 reels, with no winning for that scatter
				// already in the result.
				if (reelsWith.Count == payout.Count - 1 && reelsWith.Count < grid.Count
					&& !result.Winnings.Any(w => w.Payout.Type == payout.Type && w.Payout.SymbolName == payout.SymbolName))
				{
					// The last reel without the symbol is named: on 5 reels with the symbol on
					// reels 0 and 1 and Count 3, that is reel 4.
					int missing = Enumerable.Range(0, grid.Count).Last(r => !reelsWith.Contains(r));
					return new HypeHint
					{
						ChanceMap = hype.NearHit,
						Payout = payout,
						NearHit = new HypeHint.NearHitInfo { ReelIndex = missing },
					};
				}
			}
			return null;
		}

		private List<FlushVFXResult> GetFlushResults(MachineSymbols grid)
		{
			var results = new List<FlushVFXResult>();
			if (Config.FlushVFXConfigs == null)
			{
				return results;
			}

			foreach (FlushVFXConfig flush in Config.FlushVFXConfigs)
			{
				var data = new List<FlushSpawnDatum>();
				for (int reel = 0; reel < grid.Count; reel++)
				{
					// Excluded reels, and configs without a symbol, spawn nothing.
					if (flush.ExcludedReels.Contains(reel) || flush.Symbol == null)
					{
						continue;
					}
					int run = 0;
					for (int row = 0; row < grid[reel].Count; row++)
					{
						// Counts consecutive enabled matching cells down the reel; a gap resets
						// the run.
						run = grid[reel][row].Name == flush.Symbol.Name && !IsDisabled(reel, row) ? run + 1 : 0;
						// Each full run spawns a flush anchored at its top row, and the reset
						// keeps spawns from overlapping: with Height 2 and four matching rows,
						// flushes start at rows 0 and 2.
						if (run == flush.Height)
						{
							data.Add(new FlushSpawnDatum(flush.Symbol, reel, row - run + 1, flush.Height, flush.Width));
							run = 0;
						}
					}
				}
				// Only configs that spawned something add a result.
				if (data.Count > 0)
				{
					results.Add(new FlushVFXResult { FlushSpawnData = data });
				}
			}
			return results;
		}

		#endregion
	}
}
