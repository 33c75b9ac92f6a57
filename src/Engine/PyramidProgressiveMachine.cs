using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>
	/// The pyramid: on each level a pick either moves up ("MoveUp") or pays a prize and ends the bonus;
	/// moving up past the top level wins a progressive jackpot tier (a resource of that name, count 1).
	/// </summary>
	public class PyramidProgressiveMachine : BonusMachine
	{
		public ProgressiveJackpotsConfig Config
		{
			get { return PyramidConfig; }
		}

		private PyramidConfig PyramidConfig { get; set; }

		public PyramidProgressiveMachine(PyramidConfig config)
			: base(config)
		{
			PyramidConfig = config;
		}

		/// <summary>The picks in order; miniPayout: the prize of each level climbed that the player passed by.</summary>
		public Queue<Resource> BuildWinnings(User user, double bet, out Queue<Resource> miniPayout)
		{
			var picks = new Queue<Resource>();
			miniPayout = new Queue<Resource>();
			foreach (PyramidLevel level in PyramidConfig.Levels)
			{
				double prize = WeightedValue.Pick(level.Prizes).Value * bet;
				if (!SlotRandom.Chance(level.MoveUpChance))
				{
					picks.Enqueue(new Resource { Name = Payout.REWARD_CREDITS, Count = prize });
					return picks;
				}
				picks.Enqueue(new Resource { Name = "MoveUp", Count = 1 });
				miniPayout.Enqueue(new Resource { Name = Payout.REWARD_CREDITS, Count = prize });
			}

			WeightedValue tier = WeightedValue.Pick(PyramidConfig.JackpotTiers);
			if (tier != null && user.GetJackpot(PyramidConfig.Name, tier.Name, 0) > 0)
			{
				picks.Enqueue(new Resource { Name = tier.Name, Count = 1 });
			}
			else if (miniPayout.Count > 0)
			{
				picks.Enqueue(new Resource { Name = Payout.REWARD_CREDITS, Count = miniPayout.Peek().Count });
			}
			return picks;
		}
	}

	public class PyramidLevel
	{
		public double MoveUpChance { get; set; }
		public List<WeightedValue> Prizes { get; set; }
	}

	public class PyramidConfig : ProgressiveJackpotsConfig
	{
		public List<PyramidLevel> Levels { get; set; }
		/// <summary>{"Name": "MiniJackpot"|"MajorJackpot"|"GrandJackpot", "Weight"}: the tier won at the top.</summary>
		public List<WeightedValue> JackpotTiers { get; set; }

		public PyramidConfig(Stream stream)
			: base(stream)
		{
		}

		protected override void Read(JObject data)
		{
			base.Read(data);
			Levels = ConfigReader.List(data, "Levels", t => new PyramidLevel
			{
				MoveUpChance = ConfigReader.Num((JObject)t, "MoveUpChance"),
				Prizes = ReadWeighted((JObject)t, "Prizes"),
			});
			JackpotTiers = ReadWeighted(data, "JackpotTiers");
		}

		public override ISlotMachine CreateMachine(CrossFeatureStateContainer featureState)
		{
			return new PyramidProgressiveMachine(this);
		}
	}
}
