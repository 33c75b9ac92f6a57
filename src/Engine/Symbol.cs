using Newtonsoft.Json.Linq;

namespace Engine
{
	public class Symbol
	{
		public const string TYPE_WILD = "Wild";
		public const string TYPE_SCATTER = "Scatter";
		public const string TYPE_BONUS = "Bonus";

		public string Name { get; set; }
		public string ArtAsset { get; set; }
		/// <summary>"Normal", "Wild", "Scatter" or "Bonus".</summary>
		public string Type { get; set; }
		public string HitSound { get; set; }
		public string AnticipationAnimation { get; set; }
		/// <summary>Line wins that contain this symbol as a wild are multiplied by it.</summary>
		public double WildMultiplier { get; set; }
		/// <summary>How many times this symbol landed in view on the last spin.</summary>
		public int HitCount { get; set; }

		public bool IsWild()
		{
			return Type == TYPE_WILD;
		}

		/// <summary>Wilds stand in for symbols that are neither scatters nor bonus symbols.</summary>
		public bool CanBeSubstituted()
		{
			return Type != TYPE_SCATTER && Type != TYPE_BONUS && Type != TYPE_WILD;
		}

		internal static Symbol Read(JToken token)
		{
			var data = (JObject)token;
			string name = ConfigReader.Str(data, "Name");
			return new Symbol
			{
				Name = name,
				ArtAsset = ConfigReader.Str(data, "ArtAsset", "symbol_" + (name ?? string.Empty).ToLower()),
				Type = ConfigReader.Str(data, "Type", "Normal"),
				HitSound = ConfigReader.Str(data, "HitSound", string.Empty),
				AnticipationAnimation = ConfigReader.Str(data, "AnticipationAnimation", string.Empty),
				WildMultiplier = ConfigReader.Num(data, "WildMultiplier", 1),
			};
		}
	}
}
