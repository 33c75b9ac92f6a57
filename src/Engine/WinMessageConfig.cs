using System.Collections.Generic;

namespace Engine
{
	/// <summary>Messages shown for a win between Minimum and Maximum times the bet.</summary>
	public class WinMessageConfig
	{
		public double Minimum { get; set; }
		public double Maximum { get; set; }
		public List<string> Messages { get; set; }
	}
}
