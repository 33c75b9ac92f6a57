/*
 * Accumulates a player's analytics totals: spin and bet counts, bet sums, per-machine win
 * multipliers and economy flows keyed by source. TrackSpin feeds the spin counters and both credit
 * flow tables. The other Track methods add to their table through Add, which starts a missing key
 * at zero. Generic flows are split by currency through GetFlows, which creates a currency's table
 * on first use.
 */
using System;
using System.Collections.Generic;

namespace Engine
{
	/// <summary>Analytics state kept with the player: install/play/purchase history and the session's economy flows.</summary>
	public class Stats
	{
		public DateTime? InstallDate { get; set; }
		public DateTime? LastPlayed { get; set; }
		public DateTime? LastPlayedDay { get; set; }
		public DateTime? LastPossibleSessionEnd { get; set; }
		public bool SessionDataFlushed { get; set; }
		public bool HasSpunOnceThisSession { get; set; }
		public string RegisteredEmail { get; set; }
		public int ChallengesCompleted { get; set; }

		public bool PayerStatus { get; set; }
		public bool PayerStatusVerified { get; set; }
		public int PayerVerifiedCount { get; set; }
		public bool IsHighRoller { get; set; }
		public double FirstPurchasePrice { get; set; }
		public int? FirstPurchaseLevel { get; set; }
		public int? FirstPurchaseTenure { get; set; }
		public DateTime? LastPurchase { get; set; }
		public int TotalTransactions { get; set; }
		/// <summary>Dollars.</summary>
		public double TotalSpend { get; set; }
		/// <summary>Credits bought.</summary>
		public double SumPurchases { get; set; }

		public int SpinCount { get; set; }
		public int BetCount { get; set; }
		public double SumBets { get; set; }
		/// <summary>
		/// Holds a running sum of win-to-bet ratios per machine name, not an average.
		/// </summary>
		public Dictionary<string, double> SumWinMultipliers { get; set; }
		public Dictionary<string, double> CreditInflow { get; set; }
		public Dictionary<string, double> CreditOutflow { get; set; }
		public Dictionary<string, StatParams> CreditInflowStatParams { get; set; }
		public Dictionary<string, StatParams> CreditOutflowStatParams { get; set; }
		public Dictionary<string, double> VIPPointInflow { get; set; }
		/// <summary>Currency -> source -> amount.</summary>
		public Dictionary<string, Dictionary<string, double>> GenericInflow { get; set; }
		public Dictionary<string, Dictionary<string, double>> GenericOutflow { get; set; }

		public Stats()
		{
			SumWinMultipliers = new Dictionary<string, double>();
			CreditInflow = new Dictionary<string, double>();
			CreditOutflow = new Dictionary<string, double>();
			CreditInflowStatParams = new Dictionary<string, StatParams>();
			CreditOutflowStatParams = new Dictionary<string, StatParams>();
			VIPPointInflow = new Dictionary<string, double>();
			GenericInflow = new Dictionary<string, Dictionary<string, double>>();
			GenericOutflow = new Dictionary<string, Dictionary<string, double>>();
		}

		public void TrackInflow(string source, double count, bool featured)
		{
			Add(CreditInflow, source, count);
			// Only the latest featured flag per source is kept, overwriting the previous one on
			// every call.
			CreditInflowStatParams[source] = new StatParams { IsFeaturedMachine = featured };
		}

		public void TrackOutflow(string source, double count, bool featured)
		{
			Add(CreditOutflow, source, count);
			CreditOutflowStatParams[source] = new StatParams { IsFeaturedMachine = featured };
		}

		public void TrackVIPPointInflow(string source, double count)
		{
			Add(VIPPointInflow, source, count);
		}

		public void TrackGenericInflow(string currency, string source, double count)
		{
			Add(GetFlows(GenericInflow, currency), source, count);
		}

		public void TrackGenericOutflow(string currency, string source, double count)
		{
			Add(GetFlows(GenericOutflow, currency), source, count);
		}

		/// <summary>One paid spin on a machine: bet and win counted for the session's spin and economy stats.</summary>
		public void TrackSpin(string machineName, double bet, double win, bool featured)
		{
			SpinCount++;
			BetCount++;
			SumBets += bet;
			// The multiplier is skipped for a zero or negative bet, which also avoids dividing by
			// zero; e.g. bet 10 and win 25 add 2.5 to the machine's sum.
			if (bet > 0)
			{
				TrackWinMultiplier(machineName, win / bet);
			}
			// The bet is always recorded as outflow, even when zero, while a win is recorded as
			// inflow only when positive.
			TrackOutflow(machineName, bet, featured);
			if (win > 0)
			{
				TrackInflow(machineName, win, featured);
			}
		}

		public void TrackWinMultiplier(string machineName, double winMultiplier)
		{
			Add(SumWinMultipliers, machineName, winMultiplier);
		}

		private static Dictionary<string, double> GetFlows(Dictionary<string, Dictionary<string, double>> flows, string currency)
		{
			Dictionary<string, double> bySource;
			// Creates and stores a currency's source table on first use, so callers can add to it
			// directly.
			if (!flows.TryGetValue(currency, out bySource))
			{
				bySource = new Dictionary<string, double>();
				flows[currency] = bySource;
			}
			return bySource;
		}

		private static void Add(Dictionary<string, double> totals, string key, double count)
		{
			double total;
			// A missing key leaves total at 0, so the first call sets the key to count; e.g.
			// adding 5 and then 3 gives 8.
			totals.TryGetValue(key, out total);
			totals[key] = total + count;
		}

		public class StatParams
		{
			public bool IsFeaturedMachine { get; set; }
		}
	}
}
