using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>The mega wheel: one spin lands on a weighted slice paying a multiple of the bet or a progressive jackpot.</summary>
	public class MegaWheelBonusMachine : BonusMachine
	{
		public ProgressiveJackpotsConfig Config
		{
			get { return WheelConfig; }
		}

		private MegaWheelConfig WheelConfig { get; set; }

		public MegaWheelBonusMachine(MegaWheelConfig config)
			: base(config)
		{
			WheelConfig = config;
		}

		/// <summary>The prize of the slice landed on (pick); jackpot is its tier or empty.</summary>
		public Resource GetResult(double bet, out int pick, out string jackpot, User user)
		{
			pick = SlotRandom.PickWeighted(WheelConfig.Slices, s => s.Weight);
			WeightedValue slice = WheelConfig.Slices[pick];
			jackpot = slice.Name ?? string.Empty;
			double credits = string.IsNullOrEmpty(slice.Name) ? slice.Value * bet : user.GetJackpot(WheelConfig.Name, slice.Name, 0);
			return new Resource { Name = Payout.REWARD_CREDITS, Count = credits };
		}

		/// <summary>The credits of each slice, by slice index (jackpot slices show 0: their value is the live jackpot).</summary>
		public List<double> GetPayouts(double bet)
		{
			return WheelConfig.Slices.Select(s => string.IsNullOrEmpty(s.Name) ? s.Value * bet : 0).ToList();
		}
	}

	public class MegaWheelConfig : ProgressiveJackpotsConfig
	{
		/// <summary>{"Value": multiplier, "Weight"} or {"Name": jackpot tier, "Weight"}.</summary>
		public List<WeightedValue> Slices { get; set; }

		public MegaWheelConfig(Stream stream)
			: base(stream)
		{
		}

		protected override void Read(JObject data)
		{
			base.Read(data);
			Slices = ReadWeighted(data, "Slices");
		}

		public override ISlotMachine CreateMachine(CrossFeatureStateContainer featureState)
		{
			return new MegaWheelBonusMachine(this);
		}
	}
}
