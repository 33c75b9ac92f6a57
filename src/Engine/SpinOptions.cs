namespace Engine
{
	public class SpinOptions
	{
		/// <summary>The spin costs nothing (missions' free max-bet spins, the hourly bonus machine).</summary>
		public bool FreeSpin { get; set; }
		/// <summary>Multiplies every credit win of the spin.</summary>
		public double Multiplier { get; set; }
		/// <summary>Multiplies the experience the spin gives (XP boost modifiers).</summary>
		public double ExpMultiplier { get; set; }

		public SpinOptions()
		{
			Multiplier = 1;
			ExpMultiplier = 1;
		}
	}
}
