namespace Engine
{
	/// <summary>
	/// The outcome of a spin for the machine views: the spin, the machine it ran on (PreviousMachine),
	/// the machine the game switched to (ChangedMachine, null when none) and the view that shows it next.
	/// </summary>
	public class FeatureActionResult
	{
		public Spin Spin { get; set; }
		public ISlotMachine PrimaryMachine { get; set; }
		public ISlotMachine PreviousMachine { get; set; }
		public ISlotMachine ChangedMachine { get; set; }
		public SimpleMachineFeature CurrentView { get; set; }

		public bool IsPrimaryMachine
		{
			get { return PreviousMachine != null && PreviousMachine == PrimaryMachine; }
		}
	}
}
