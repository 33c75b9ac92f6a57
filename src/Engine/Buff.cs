namespace Engine
{
	/// <summary>A lasting effect a machine leaves on the player between spins, owned by one machine.</summary>
	public class Buff
	{
		public string MachineName { get; set; }
		public string MachineType { get; set; }
		/// <summary>The bet resource of the machine that made the buff (its free spins or "Credits").</summary>
		public string BetResource { get; set; }
	}
}
