/*
 * Fills a board of NumItems prizes, each drawn by weight independently, and splits them by
 * position. The first NumPicks go to the won queue and the rest to the unpicked queue, both in
 * draw order.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>Pick items from a board of NumItems prizes: the first NumPicks revealed are won, the rest are shown after.</summary>
	public class PickRandomBonusMachine : BonusMachine
	{
		public PickRandomConfig Config { get; private set; }

		public PickRandomBonusMachine(PickRandomConfig config)
			: base(config)
		{
			Config = config;
		}

		/// <summary>The prizes the picks reveal (won); miniPayout: the unpicked prizes.</summary>
		public Queue<Resource> BuildWinnings(double bet, out Queue<Resource> miniPayout)
		{
			var won = new Queue<Resource>();
			miniPayout = new Queue<Resource>();
			for (int i = 0; i < Config.NumItems; i++)
			{
				WeightedValue prize = WeightedValue.Pick(Config.Prizes);
				// Unnamed or credit prizes scale with the bet (Value 4 and bet 10 give 40
				// credits); other resources keep their raw count.
				var resource = new Resource
				{
					Name = prize.Name ?? Payout.REWARD_CREDITS,
					Count = prize.Name == null || prize.Name == Payout.REWARD_CREDITS ? prize.Value * bet : prize.Value,
				};
				(i < Config.NumPicks ? won : miniPayout).Enqueue(resource);
			}
			return won;
		}
	}

	public class PickRandomConfig : BonusBaseConfig
	{
		public int NumItems { get; set; }
		public int NumPicks { get; set; }
		public List<WeightedValue> Prizes { get; set; }

		public PickRandomConfig(Stream stream)
			: base(stream)
		{
		}

		protected override void Read(JObject data)
		{
			base.Read(data);
			NumPicks = ConfigReader.Int(data, "NumPicks", 3);
			// NumItems defaults to NumPicks, which itself defaults to 3, so a config with no board
			// size wins every prize.
			NumItems = ConfigReader.Int(data, "NumItems", NumPicks);
			Prizes = ReadWeighted(data, "Prizes");
		}

		public override ISlotMachine CreateMachine(CrossFeatureStateContainer featureState)
		{
			return new PickRandomBonusMachine(this);
		}
	}
}
