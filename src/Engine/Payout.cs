/*
 * Reads paytable entries from JSON, choosing the payout subclass from Type, and later turns an
 * entry's Amount into a Resource for a win. Credit amounts are multiplied by the bet, the caller's
 * multiplier, the spin options' multiplier and a per-symbol level from the user's upgrade
 * resource. Other reward types use only the level. Copies with a replaced Amount keep every other
 * field.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>
	/// A paytable entry: Count of Symbol pays Amount of RewardType. Credits scale with the bet;
	/// other rewards (free spins, bonus entries) are counts.
	/// </summary>
	public class Payout
	{
		public const string TYPE_ORDERED = "Ordered";
		public const string TYPE_UNORDERED = "Unordered";
		public const string TYPE_SCATTER = "Scatter";
		public const string TYPE_INDEPENDANT_SCATTER = "IndependantScatter";
		public const string REWARD_CREDITS = "Credits";
		public const string REWARD_REPLAY = "Replay";

		public string Key { get; set; }
		public string Type { get; set; }
		public int Count { get; set; }
		public double Amount { get; set; }
		public string RewardType { get; set; }
		public bool IsBonus { get; set; }
		/// <summary>"MiniJackpot", "MajorJackpot" or "GrandJackpot" for a progressive jackpot line.</summary>
		public string JackpotTier { get; set; }
		/// <summary>An independant scatter that pays the value the pre-free-spin wheel collected.</summary>
		public bool DynamicScatter { get; set; }

		public bool IsCredits
		{
			get { return RewardType == REWARD_CREDITS; }
		}

		public Symbol Symbol
		{
			// Looks the symbol up by name through the owning config each time; gives null for an
			// entry read without a config.
			get { return Config == null ? null : Config.FindSymbol(SymbolName); }
		}

		internal string SymbolName { get; set; }
		internal SlotConfig Config { get; set; }
		/// <summary>Amount is already in credits (jackpots, bonus totals): not scaled by the bet.</summary>
		internal bool FixedAmount { get; set; }

		public Resource GetScaledPayout(double bet, User user, double multiplier = 1, SpinOptions options = null)
		{
			double level = GetSymbolLevelMultiplier(user);
			double count;
			if (IsCredits)
			{
				double optionMultiplier = options == null ? 1 : options.Multiplier;
				// Example: Amount 5, bet 2, multiplier 3, options 1 and level 1.5 give 5*2*3*1*1.5
				// = 45 credits; with FixedAmount the bet is skipped, giving 22.5.
				count = (FixedAmount ? Amount : Amount * bet) * multiplier * optionMultiplier * level;
			}
			else
			{
				// Non-credit rewards such as free spins ignore the bet and both multipliers, but
				// the symbol level still scales their count.
				count = Amount * level;
			}

			return new Resource { Name = RewardType, Count = count };
		}

		/// <summary>Upgraded symbols (resource "&lt;machine&gt;&lt;symbol&gt;") pay by the config's SymbolLevels.</summary>
		private double GetSymbolLevelMultiplier(User user)
		{
			if (user == null || Config == null || Config.SymbolLevels == null || SymbolName == null)
			{
				return 1;
			}

			List<double> levels;
			if (!Config.SymbolLevels.TryGetValue(SymbolName, out levels) || levels.Count == 0)
			{
				return 1;
			}

			// The user's upgrade count picks the entry, clamped to the list: with levels [1, 1.5,
			// 2], a count of 5 uses 2 and a negative count uses 1.
			int level = (int)user.GetResource(Config.Name + SymbolName).Count;
			return levels[System.Math.Max(0, System.Math.Min(level, levels.Count - 1))];
		}

		internal Payout CopyWithAmount(double amount, bool fixedAmount)
		{
			// MemberwiseClone is shallow, so the copy shares Config and every other reference with
			// this entry.
			var copy = (Payout)MemberwiseClone();
			copy.Amount = amount;
			copy.FixedAmount = fixedAmount;
			return copy;
		}

		internal static Payout Read(JToken token, SlotConfig config)
		{
			var data = (JObject)token;
			// A missing Type defaults to Ordered; other types such as Scatter use the plain Payout
			// class.
			string type = ConfigReader.Str(data, "Type", TYPE_ORDERED);
			Payout payout;
			if (type == TYPE_ORDERED)
			{
				payout = new OrderedLinePayout();
			}
			else if (type == TYPE_UNORDERED)
			{
				payout = new UnorderedLinePayout();
			}
			else
			{
				payout = new Payout();
			}

			payout.Type = type;
			payout.SymbolName = ConfigReader.Str(data, "Symbol");
			payout.Count = ConfigReader.Int(data, "Count");
			payout.Amount = ConfigReader.Num(data, "Amount");
			payout.RewardType = ConfigReader.Str(data, "RewardType", REWARD_CREDITS);
			payout.IsBonus = ConfigReader.Bool(data, "IsBonus");
			payout.JackpotTier = ConfigReader.Str(data, "JackpotTier");
			payout.DynamicScatter = ConfigReader.Bool(data, "DynamicScatter");
			// Without an explicit Key, the key is Symbol_Count, for example "Cherry_3".
			payout.Key = ConfigReader.Str(data, "Key", payout.SymbolName + "_" + payout.Count);
			payout.Config = config;
			return payout;
		}
	}
}
