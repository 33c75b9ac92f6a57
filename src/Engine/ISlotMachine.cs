using System.Collections.Generic;

namespace Engine
{
	/// <summary>A machine the game spins: a slot machine or a bonus machine.</summary>
	public interface ISlotMachine
	{
		SlotConfig Config { get; }

		List<Bet> GetBetsForLevel(int level);

		/// <summary>The machine's category (Main, FreeSpin, Bonus): names its transitions.</summary>
		string GetMachineIdentifier();

		string GetBetResourceName();

		T GetFeature<T>() where T : class;

		/// <summary>The wins the reels would show at these top stops (features and bet left out).</summary>
		Winning[] GetWinningsForStop(List<int> stops);

		bool CanSpin(double bet, User user);

		/// <summary>Spins: charges the user (Result.SpinCost), pays every win into the user, adds experience.</summary>
		Spin Spin(double bet, User user, SpinOptions options);
	}
}
