using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>The ball drop: the bonus gives a drawn number of balls; the bins they fall in pay (the bonus view rolls them).</summary>
	public class PachinkoBonusMachine : BonusMachine
	{
		public PachinkoConfig Config { get; private set; }

		public PachinkoBonusMachine(PachinkoConfig config)
			: base(config)
		{
			Config = config;
		}

		public int GetBallCount()
		{
			return (int)WeightedValue.Pick(Config.BallCounts).Value;
		}
	}

	/// <summary>What a ball paid when it landed.</summary>
	public class PachinkoReward
	{
		public Resource Reward { get; set; }
	}

	public class PachinkoConfig : BonusBaseConfig
	{
		public List<WeightedValue> BallCounts { get; set; }

		public PachinkoConfig(Stream stream)
			: base(stream)
		{
		}

		protected override void Read(JObject data)
		{
			base.Read(data);
			BallCounts = ReadWeighted(data, "BallCounts");
		}

		public override ISlotMachine CreateMachine(CrossFeatureStateContainer featureState)
		{
			return new PachinkoBonusMachine(this);
		}
	}
}
