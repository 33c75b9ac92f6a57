namespace Engine.Machine
{
	/// <summary>A lobby wheel: it may be spun while the player holds spins in the SpinAmountKey resource.</summary>
	public abstract class LobbyWheelMachine
	{
		public const string SpinAmountKey = "LobbyWheelSpins";
	}
}
