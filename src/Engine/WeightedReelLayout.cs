using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Engine
{
	/// <summary>A weighted reel strip; its total stops is the sum of the stop weights.</summary>
	public class WeightedReelLayout : List<WeightedSymbol>
	{
		public int GetTotalStops()
		{
			double total = 0;
			foreach (WeightedSymbol stop in this)
			{
				total += stop.Weight;
			}
			return (int)System.Math.Round(total);
		}

		/// <summary>Index of a stop drawn in proportion to the stop weights.</summary>
		public int PickStop()
		{
			int index = SlotRandom.PickWeighted(this, s => s.Weight);
			return index < 0 ? SlotRandom.Next(System.Math.Max(1, Count)) : index;
		}

		/// <summary>A strip is an array of "Name", "Name:weight" or {"Symbol","Weight","TotalPieces","SubPiecePosition"}.</summary>
		internal static WeightedReelLayout Read(JToken token)
		{
			var layout = new WeightedReelLayout();
			foreach (JToken stop in (JArray)token)
			{
				var weighted = new WeightedSymbol();
				if (stop.Type == JTokenType.String)
				{
					string[] parts = stop.ToString().Split(':');
					weighted.SymbolName = parts[0];
					if (parts.Length > 1)
					{
						weighted.Weight = double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
					}
				}
				else
				{
					var data = (JObject)stop;
					weighted.SymbolName = ConfigReader.Str(data, "Symbol");
					weighted.Weight = ConfigReader.Num(data, "Weight", 1);
					weighted.TotalPieces = ConfigReader.Int(data, "TotalPieces", 1);
					weighted.SubPiecePosition = ConfigReader.Int(data, "SubPiecePosition", 0);
				}
				layout.Add(weighted);
			}
			return layout;
		}
	}
}
