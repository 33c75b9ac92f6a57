using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>Pick N of the items: the bonus draws NumPicks distinct items by weight and pays them (credits times the bet).</summary>
	public class PickNBonusMachine : BonusMachine
	{
		public PickNConfig Config { get; private set; }

		public PickNBonusMachine(PickNConfig config)
			: base(config)
		{
			Config = config;
		}

		protected override SpinResult CreateResult(double bet, User user, double entries)
		{
			var result = new SpinResult();
			List<WeightedValue> items = Config.Items.ToList();
			for (int pick = 0; pick < Config.NumPicks && items.Count > 0; pick++)
			{
				WeightedValue item = WeightedValue.Pick(items) ?? items[0];
				items.Remove(item);
				result.Winnings.Add(Reward(item.Name ?? Payout.REWARD_CREDITS, item.Value));
			}
			return result;
		}
	}

	public class PickNConfig : BonusBaseConfig
	{
		public int NumPicks { get; set; }
		/// <summary>{"Name": resource, "Value": amount (credits: times the bet), "Weight"}.</summary>
		public List<WeightedValue> Items { get; set; }

		public PickNConfig(Stream stream)
			: base(stream)
		{
		}

		protected override void Read(JObject data)
		{
			base.Read(data);
			NumPicks = ConfigReader.Int(data, "NumPicks", 1);
			Items = ReadWeighted(data, "Items");
		}

		public override ISlotMachine CreateMachine(CrossFeatureStateContainer featureState)
		{
			return new PickNBonusMachine(this);
		}
	}
}
