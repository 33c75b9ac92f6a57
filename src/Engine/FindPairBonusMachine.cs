using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>
	/// Find a pair: tiles are turned until a prize shows a second time; that prize is won. The board holds
	/// each prize twice; the tiles left unturned are shown after.
	/// </summary>
	public class FindPairBonusMachine : BonusMachine
	{
		public FindPairConfig Config { get; private set; }

		public FindPairBonusMachine(FindPairConfig config)
			: base(config)
		{
			Config = config;
		}

		/// <summary>The tiles in turning order, the last one completing the won pair; miniPayout: the unturned tiles.</summary>
		public Queue<GraphicAndResource> BuildWinnings(double bet, out Queue<GraphicAndResource> miniPayout)
		{
			WeightedValue winner = WeightedValue.Pick(Config.Prizes);
			List<WeightedValue> others = Config.Prizes.Where(p => p != winner).OrderBy(p => SlotRandom.NextDouble()).ToList();

			int shown = SlotRandom.Next(others.Count + 1);
			var turned = others.Take(shown).ToList();
			turned.Insert(SlotRandom.Next(turned.Count + 1), winner);
			turned.Add(winner);

			var left = new List<WeightedValue>(others.Skip(shown));
			left.AddRange(others);
			left = left.OrderBy(p => SlotRandom.NextDouble()).ToList();

			var fill = new Queue<GraphicAndResource>(turned.Select(p => Tile(p, bet)));
			miniPayout = new Queue<GraphicAndResource>(left.Select(p => Tile(p, bet)));
			return fill;
		}

		private static GraphicAndResource Tile(WeightedValue prize, double bet)
		{
			return new GraphicAndResource { Graphic = prize.Name, Name = Payout.REWARD_CREDITS, Count = prize.Value * bet };
		}
	}

	/// <summary>A prize with the picture that shows it.</summary>
	public class GraphicAndResource : Resource
	{
		public string Graphic { get; set; }
	}

	public class FindPairConfig : BonusBaseConfig
	{
		/// <summary>{"Name": graphic, "Value": multiplier of the bet, "Weight": chance to be the pair found}.</summary>
		public List<WeightedValue> Prizes { get; set; }

		public FindPairConfig(Stream stream)
			: base(stream)
		{
		}

		protected override void Read(JObject data)
		{
			base.Read(data);
			Prizes = ReadWeighted(data, "Prizes");
		}

		public override ISlotMachine CreateMachine(CrossFeatureStateContainer featureState)
		{
			return new FindPairBonusMachine(this);
		}
	}
}
