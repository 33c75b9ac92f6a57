/*
 * Reads a slot machine's JSON config in a fixed order, then links symbol names to Symbol objects.
 * Read first fills the scalar settings with their fallbacks, then the per-variant sections,
 * keeping every variant of layouts, mechanic weights and super symbols in private lists. It then
 * derives the reel and row counts that paylines, disabled cells and flush effects are sized from.
 * It ends with Bind, which resolves the names in every kept variant through FindSymbol. After
 * loading, the public properties read the Current entry of each Variants, GetBetsForLevel and
 * GetWinSound answer lookups, and CreateMachine builds the spinning machine from this config.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>
	/// A slot machine's config: symbols, weighted reel strips, paylines, paytable, features and presentation
	/// values. Symbols, Layout, Payouts, Anticipation, Hype, MechanicWeights and SuperSymbols hold one
	/// array entry per variant.
	/// </summary>
	public class SlotConfig : MachineConfig
	{
		public const string SUPER_STACK_SYMBOL = "SuperStack";

		/// <summary>
		/// Null until OverrideBets is called; null or empty sends GetBetsForLevel to the game-wide
		/// bets.
		/// </summary>
		private List<Bet> overrideBets;
		/// <summary>
		/// Every variant of these sections is kept, not only the current one, so Bind can resolve
		/// symbol names in all of them.
		/// </summary>
		private List<List<WeightedReelLayout>> allLayouts;
		private List<List<List<WeightedSymbol>>> allMechanicWeights;
		private List<List<SuperSymbol>> allSuperSymbols;

		public string MachineUIType { get; set; }
		public bool ClassicSlotsLayout { get; set; }
		public bool HasCustomInfoDialog { get; set; }
		public double HelpDialogMultiplier { get; set; }
		public double CreditRollupExponent { get; set; }
		public double BigWinThreshold { get; set; }
		public double MegaWinThreshold { get; set; }
		public double UltraWinThreshold { get; set; }
		public float SpinTimeBeforeFirstStop { get; set; }
		public float SpinTimeBetweenEachStop { get; set; }
		public float SpinningSpeed { get; set; }
		public string SymbolBG { get; set; }
		public string FreespinTransition { get; set; }
		/// <summary>"Wilds" (wilds stick), "ReelRespin" (reels lock for respins), "MultiStickyRespin", "SuperStack".</summary>
		public string StickyPattern { get; set; }
		public string StickyClearPattern { get; set; }
		public bool StickyWinningReset { get; set; }
		public bool ShowRespinCounter { get; set; }
		public bool DisableDimming { get; set; }
		public bool DisableSpinBlur { get; set; }
		public int ModulusAlignedSwaps { get; set; }
		/// <summary>"13,6,13" or one block per variant: "13,6,13:1,1,1".</summary>
		public string ReelStartPositions { get; set; }
		public int MachineVariants { get; set; }
		public int ReelCount { get; set; }
		public int VisibleSymbolsPerReel { get; set; }

		public List<Payline> Paylines { get; set; }
		public List<WinMessageConfig> WinMessages { get; set; }
		public List<WinSound> WinSounds { get; set; }
		public List<FlushVFXConfig> FlushVFXConfigs { get; set; }
		public Dictionary<string, List<double>> SymbolLevels { get; set; }
		public List<int> SymbolUpgradeCosts { get; set; }
		public List<PaytableEntry> PaytableLayout { get; set; }
		/// <summary>Starting chain grids of the breaking-chains feature; a new one starts when all chains broke.</summary>
		public List<ChainLayout> ChainLayouts { get; set; }
		public WildBurstConfig WildBurst { get; set; }
		/// <summary>Respins a locked reel gives ("ReelRespin").</summary>
		public int RespinCount { get; set; }
		/// <summary>The centre-line symbol that locks its reel ("ReelRespin"); any wild when empty.</summary>
		public string RespinSymbol { get; set; }
		/// <summary>Symbols a reel slides one stop to bring onto the centre line, with NudgeChance.</summary>
		public List<string> NudgeSymbols { get; set; }
		public double NudgeChance { get; set; }

		public Variants<List<Symbol>> SymbolVariants { get; private set; }
		public Variants<List<WeightedReelLayout>> LayoutVariants { get; private set; }
		public Variants<List<Payout>> PayoutVariants { get; private set; }
		public Variants<AnticipationConfig> AnticipationVariant { get; private set; }
		/// <summary>Null when the config has no hype section.</summary>
		public Variants<HypeConfig> HypeVariant { get; private set; }
		public Variants<List<List<WeightedSymbol>>> MechanicWeightVariants { get; private set; }
		public Variants<List<SuperSymbol>> SuperSymbolVariants { get; private set; }

		public List<Symbol> Symbols
		{
			get { return SymbolVariants.Current; }
		}

		public List<WeightedReelLayout> Layout
		{
			get { return LayoutVariants.Current; }
		}

		public List<Payout> Payouts
		{
			get { return PayoutVariants.Current; }
		}

		public AnticipationConfig Anticipation
		{
			get { return AnticipationVariant.Current; }
		}

		public HypeConfig Hype
		{
			get { return HypeVariant == null ? null : HypeVariant.Current; }
		}

		/// <summary>Per mechanic, the weighted symbols it may show ([0]: the "SuperStack" stops).</summary>
		public List<List<WeightedSymbol>> MechanicWeights
		{
			get { return MechanicWeightVariants.Current; }
		}

		public List<SuperSymbol> SuperSymbols
		{
			get { return SuperSymbolVariants.Current; }
		}

		public SlotConfig(Stream stream)
			: base(stream)
		{
		}

		protected override void Read(JObject data)
		{
			base.Read(data);

			MachineUIType = ConfigReader.Str(data, "MachineUIType");
			ClassicSlotsLayout = ConfigReader.Bool(data, "ClassicSlotsLayout");
			HasCustomInfoDialog = ConfigReader.Bool(data, "HasCustomInfoDialog");
			HelpDialogMultiplier = ConfigReader.Num(data, "HelpDialogMultiplier");
			CreditRollupExponent = ConfigReader.Num(data, "CreditRollupExponent");
			// The win thresholds fall back to 10, 25 and 50 when the config omits them.
			BigWinThreshold = ConfigReader.Num(data, "BigWinThreshold", 10);
			MegaWinThreshold = ConfigReader.Num(data, "MegaWinThreshold", 25);
			UltraWinThreshold = ConfigReader.Num(data, "UltraWinThreshold", 50);
			SpinTimeBeforeFirstStop = (float)ConfigReader.Num(data, "SpinTimeBeforeFirstStop", 0.5);
			SpinTimeBetweenEachStop = (float)ConfigReader.Num(data, "SpinTimeBetweenEachStop", 0.3);
			SpinningSpeed = (float)ConfigReader.Num(data, "SpinningSpeed", 2);
			SymbolBG = ConfigReader.Str(data, "SymbolBG");
			FreespinTransition = ConfigReader.Str(data, "FreespinTransition", string.Empty);
			StickyPattern = ConfigReader.Str(data, "StickyPattern", string.Empty);
			StickyClearPattern = ConfigReader.Str(data, "StickyClearPattern", string.Empty);
			StickyWinningReset = ConfigReader.Bool(data, "StickyWinningReset");
			ShowRespinCounter = ConfigReader.Bool(data, "ShowRespinCounter");
			DisableDimming = ConfigReader.Bool(data, "DisableDimming");
			DisableSpinBlur = ConfigReader.Bool(data, "DisableSpinBlur");
			ModulusAlignedSwaps = ConfigReader.Int(data, "ModulusAlignedSwaps");
			ReelStartPositions = ConfigReader.Str(data, "ReelStartPositions");
			RespinCount = ConfigReader.Int(data, "RespinCount", 3);
			RespinSymbol = ConfigReader.Str(data, "RespinSymbol");
			NudgeSymbols = ConfigReader.Strings(data["NudgeSymbols"]);
			NudgeChance = ConfigReader.Num(data, "NudgeChance");

			// Symbol variants are read first, since FindSymbol and Bind look names up in them.
			SymbolVariants = new Variants<List<Symbol>>(
				ReadVariants(data, "Symbols", v => ReadList(v, Symbol.Read)));
			// The layouts are kept in allLayouts as well as wrapped in LayoutVariants, because
			// Bind and the MachineVariants fallback use all variants.
			allLayouts = ReadVariants(data, "Layout", v => ReadList(v, WeightedReelLayout.Read));
			LayoutVariants = new Variants<List<WeightedReelLayout>>(allLayouts);
			PayoutVariants = new Variants<List<Payout>>(
				ReadVariants(data, "Payouts", v => ReadList(v, t => Payout.Read(t, this))));
			AnticipationVariant = new Variants<AnticipationConfig>(
				ReadVariants(data, "Anticipation", AnticipationConfig.Read));
			// Hype is optional: without a "Hype" key HypeVariant stays null, which the Hype
			// property checks. The other sections are wrapped unconditionally.
			if (data["Hype"] != null)
			{
				HypeVariant = new Variants<HypeConfig>(ReadVariants(data, "Hype", HypeConfig.Read));
			}
			allMechanicWeights = ReadVariants(data, "MechanicWeights", v => ReadList(v, t => (List<WeightedSymbol>)WeightedReelLayout.Read(t)));
			MechanicWeightVariants = new Variants<List<List<WeightedSymbol>>>(allMechanicWeights);
			allSuperSymbols = ReadVariants(data, "SuperSymbols", v => ReadList(v, ReadSuperSymbol));
			SuperSymbolVariants = new Variants<List<SuperSymbol>>(allSuperSymbols);

			// This must follow LayoutVariants: without a ReelCount key it falls back to the
			// current layout's reel count, or 0 with no layout. ReelCount and
			// VisibleSymbolsPerReel (fallback 3) must both be set before ReadPaylines and the
			// flush effects, which size their masks and heights from them.
			ReelCount = ConfigReader.Int(data, "ReelCount", Layout == null ? 0 : Layout.Count);
			VisibleSymbolsPerReel = ConfigReader.Int(data, "VisibleSymbolsPerReel", 3);
			// The fallback is the number of layout variants, but at least 1; e.g. no Layout
			// entries gives 1 and three entries give 3.
			MachineVariants = ConfigReader.Int(data, "MachineVariants", System.Math.Max(1, allLayouts.Count));

			Paylines = ReadPaylines(data);
			// An absent Maximum becomes double.MaxValue, so the last bracket has no upper bound;
			// WinSounds treats MaxWin the same way.
			WinMessages = ConfigReader.List(data, "WinMessages", t => new WinMessageConfig
			{
				Minimum = ConfigReader.Num((JObject)t, "Minimum"),
				Maximum = ConfigReader.Num((JObject)t, "Maximum", double.MaxValue),
				Messages = ConfigReader.Strings(t["Messages"]),
			});
			WinSounds = ConfigReader.List(data, "WinSounds", t => new WinSound
			{
				MinWin = ConfigReader.Num((JObject)t, "MinWin"),
				MaxWin = ConfigReader.Num((JObject)t, "MaxWin", double.MaxValue),
				SoundName = ConfigReader.Str((JObject)t, "SoundName"),
			});
			// Unlike the other lists, FlushVFXConfigs stays null when its key is absent, so Bind
			// checks for null. Height falls back to VisibleSymbolsPerReel, a full reel.
			if (data["FlushVFXConfigs"] != null)
			{
				FlushVFXConfigs = ConfigReader.List(data, "FlushVFXConfigs", t => new FlushVFXConfig
				{
					SymbolName = ConfigReader.Str((JObject)t, "Symbol"),
					Height = ConfigReader.Int((JObject)t, "Height", VisibleSymbolsPerReel),
					Width = ConfigReader.Int((JObject)t, "Width", 1),
					ExcludedReels = ConfigReader.Numbers(t["ExcludedReels"]).Select(n => (int)n).ToList(),
				});
			}
			// This is always a dictionary, left empty when SymbolLevels is absent; each key of the
			// JSON object maps to its list of numbers.
			SymbolLevels = new Dictionary<string, List<double>>();
			var levels = data["SymbolLevels"] as JObject;
			if (levels != null)
			{
				foreach (var pair in levels)
				{
					SymbolLevels[pair.Key] = ConfigReader.Numbers(pair.Value);
				}
			}
			// Casting to int truncates, so 2.9 becomes 2.
			SymbolUpgradeCosts = ConfigReader.Numbers(data["SymbolUpgradeCosts"]).Select(n => (int)n).ToList();
			PaytableLayout = ConfigReader.List(data, "PaytableLayout", t => new PaytableEntry
			{
				Type = ConfigReader.Str((JObject)t, "Type", "Text"),
				Text = ConfigReader.Str((JObject)t, "Text"),
				Image = ConfigReader.Str((JObject)t, "Image", string.Empty),
				SymbolName = ConfigReader.Str((JObject)t, "Symbol"),
				Experiment = ConfigReader.Str((JObject)t, "Experiment"),
				Variant = ConfigReader.Int((JObject)t, "Variant"),
			});
			// Each ChainLayout entry is an array of reels, and each reel is an array of numbers
			// cast to int.
			ChainLayouts = ConfigReader.List(data, "ChainLayouts", t => new ChainLayout
			{
				Grid = ((JArray)t).Select(reel => ConfigReader.Numbers(reel).Select(n => (int)n).ToList()).ToList(),
			});
			// WildBurst stays null without a "WildBurst" object. Its symbol name falls back to
			// "Wild", and both wild counts fall back to 1.
			var burst = data["WildBurst"] as JObject;
			if (burst != null)
			{
				WildBurst = new WildBurstConfig
				{
					SymbolName = ConfigReader.Str(burst, "Symbol", "Wild"),
					Chance = ConfigReader.Num(burst, "Chance"),
					MinWilds = ConfigReader.Int(burst, "MinWilds", 1),
					MaxWilds = ConfigReader.Int(burst, "MaxWilds", 1),
				};
			}

			// Bind runs last because it needs the symbols, layouts, mechanic weights, super
			// symbols, flush effects, paytable and wild burst all read.
			Bind();
		}

		public void OverrideBets(List<Bet> bets)
		{
			overrideBets = bets;
		}

		/// <summary>The bets this machine offers at a level: its own bets if it has them, else the game's.</summary>
		public List<Bet> GetBetsForLevel(int level)
		{
			if (overrideBets != null && overrideBets.Count > 0)
			{
				// Keeps the override bets unlocked at this level; if none is unlocked, the first
				// override bet is offered alone. E.g. MinLevels 1, 5 and 10 at level 6 give the
				// first two, and at level 0 only the first.
				List<Bet> bets = overrideBets.Where(b => b.MinLevel <= level).ToList();
				return bets.Count > 0 ? bets : new List<Bet> { overrideBets[0] };
			}
			return GameConfig.Instance.GetBetsForLevel(level);
		}

		public string GetWinSound(double win, double bet)
		{
			// No sound is returned when WinSounds is missing, the bet is zero or negative (which
			// also avoids dividing by zero), or there is no win.
			if (WinSounds == null || bet <= 0 || win <= 0)
			{
				return null;
			}
			double ratio = win / bet;
			// Brackets compare the win as a multiple of the bet, with MinWin inclusive and MaxWin
			// exclusive, and the first match is used. E.g. win 50 on bet 5 is ratio 10, which
			// matches a bracket 10..20 but not 5..10.
			WinSound sound = WinSounds.FirstOrDefault(s => ratio >= s.MinWin && ratio < s.MaxWin);
			return sound == null ? null : sound.SoundName;
		}

		public void ResetSymbolHitCounts()
		{
			// Only the current variant's symbols are reset.
			foreach (Symbol symbol in Symbols)
			{
				symbol.HitCount = 0;
			}
		}

		public Symbol FindSymbol(string name)
		{
			// Returns null for a null name or a missing symbol list; with duplicate names the
			// first one is returned.
			if (name == null || Symbols == null)
			{
				return null;
			}
			return Symbols.FirstOrDefault(s => s.Name == name);
		}

		public override ISlotMachine CreateMachine(CrossFeatureStateContainer featureState)
		{
			return new SingleLineSlotMachine(this, featureState);
		}

		/// <summary>Points the symbol names of strips, mechanics and effects at the symbols of the first symbol variant.</summary>
		private void Bind()
		{
			foreach (List<WeightedReelLayout> layout in allLayouts)
			{
				foreach (WeightedReelLayout reel in layout)
				{
					BindStops(reel);
				}
			}
			foreach (List<List<WeightedSymbol>> mechanics in allMechanicWeights)
			{
				foreach (List<WeightedSymbol> weights in mechanics)
				{
					BindStops(weights);
				}
			}
			{
				foreach (List<SuperSymbol> superSymbols in allSuperSymbols)
				{
					foreach (SuperSymbol superSymbol in superSymbols)
					{
						// When PaysAs is absent or names no known symbol, the super symbol pays as
						// its own symbol.
						superSymbol.Symbol = FindSymbol(superSymbol.SymbolName);
						superSymbol.PaysAs = FindSymbol(superSymbol.PaysAsName) ?? superSymbol.Symbol;
						foreach (WeightedReelLayout reel in superSymbol.ReelWeights)
						{
							BindStops(reel);
						}
					}
				}
			}
			// FlushVFXConfigs, PaytableLayout and WildBurst may be null here because their
			// sections are optional.
			if (FlushVFXConfigs != null)
			{
				foreach (FlushVFXConfig flush in FlushVFXConfigs)
				{
					flush.Symbol = FindSymbol(flush.SymbolName);
				}
			}
			if (PaytableLayout != null)
			{
				foreach (PaytableEntry entry in PaytableLayout)
				{
					entry.Symbol = FindSymbol(entry.SymbolName);
				}
			}
			if (WildBurst != null)
			{
				WildBurst.Symbol = FindSymbol(WildBurst.SymbolName);
			}
		}

		private void BindStops(List<WeightedSymbol> stops)
		{
			// Stops with no SymbolName are left untouched.
			for (int i = 0; i < stops.Count; i++)
			{
				WeightedSymbol stop = stops[i];
				if (stop.SymbolName != null)
				{
					// A name missing from the symbol list gets a new Normal symbol whose art asset
					// is the name itself, so a bound stop never has a null Symbol. The element is
					// written back because, if WeightedSymbol is a value type, the local is only a
					// copy.
					stop.Symbol = FindSymbol(stop.SymbolName) ?? new Symbol { Name = stop.SymbolName, ArtAsset = stop.SymbolName, Type = "Normal" };
					stops[i] = stop;
				}
			}
		}

		private List<Payline> ReadPaylines(JObject data)
		{
			// DisabledCells entries are [reel, row] pairs. This single mask instance is shared by
			// every payline built below.
			MachineMask disabled = MachineMask.Create(ReelCount, VisibleSymbolsPerReel);
			foreach (JToken cell in ConfigReader.Array(data, "DisabledCells"))
			{
				disabled[cell[0].Value<int>()][cell[1].Value<int>()] = true;
			}

			var paylines = new List<Payline>();
			foreach (JToken line in ConfigReader.Array(data, "Paylines"))
			{
				// A payline lists one row index per reel; e.g. [1,1,1] is the middle row of a 3x3
				// grid. Entries past ReelCount are ignored, and a shorter list leaves the
				// remaining reels unmarked.
				List<int> rows = ConfigReader.Numbers(line).Select(n => (int)n).ToList();
				MachineMask mask = MachineMask.Create(ReelCount, VisibleSymbolsPerReel);
				for (int reel = 0; reel < rows.Count && reel < ReelCount; reel++)
				{
					mask[reel][rows[reel]] = true;
				}
				paylines.Add(new Payline { Rows = rows, Mask = mask, DisabledMask = disabled });
			}
			return paylines;
		}

		private SuperSymbol ReadSuperSymbol(JToken token)
		{
			var data = (JObject)token;
			// Size falls back to 2. Symbol and PaysAs stay as names here until Bind resolves them.
			return new SuperSymbol
			{
				SymbolName = ConfigReader.Str(data, "Symbol"),
				PaysAsName = ConfigReader.Str(data, "PaysAs"),
				Size = ConfigReader.Int(data, "Size", 2),
				Chance = ConfigReader.Num(data, "Chance"),
				ReelWeights = ConfigReader.List(data, "ReelWeights", WeightedReelLayout.Read),
			};
		}

		/// <summary>Each variant-able section is an array with one entry per variant.</summary>
		protected static List<T> ReadVariants<T>(JObject data, string key, System.Func<JToken, T> read)
		{
			var variants = new List<T>();
			foreach (JToken variant in ConfigReader.Array(data, key))
			{
				variants.Add(read(variant));
			}
			return variants;
		}

		protected static List<T> ReadList<T>(JToken token, System.Func<JToken, T> read)
		{
			var list = new List<T>();
			// The token must be a JSON array; any other token makes the cast throw.
			foreach (JToken item in (JArray)token)
			{
				list.Add(read(item));
			}
			return list;
		}
	}

	/// <summary>Which symbols tease (slow the next reels) once MinCount of them landed.</summary>
	public class AnticipationConfig
	{
		public List<string> Symbols { get; set; }
		/// <summary>
		/// MinCount falls back to 2.
		/// </summary>
		public int MinCount { get; set; }
		public string HitSound { get; set; }

		internal static AnticipationConfig Read(JToken token)
		{
			var data = (JObject)token;
			return new AnticipationConfig
			{
				Symbols = ConfigReader.Strings(data["Symbols"]),
				MinCount = ConfigReader.Int(data, "MinCount", 2),
				HitSound = ConfigReader.Str(data, "HitSound", string.Empty),
			};
		}
	}

	/// <summary>A spin turns MinWilds..MaxWilds random cells wild with Chance.</summary>
	public class WildBurstConfig
	{
		public Symbol Symbol { get; set; }
		public double Chance { get; set; }
		public int MinWilds { get; set; }
		public int MaxWilds { get; set; }

		/// <summary>
		/// Read from the config and resolved into Symbol by Bind.
		/// </summary>
		internal string SymbolName { get; set; }
	}
}
