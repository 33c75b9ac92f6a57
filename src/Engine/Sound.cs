namespace Engine
{
	/// <summary>Machine sound cues (SimpleSound maps them to clips).</summary>
	public enum Sound
	{
		ReelSpin,
		ReelStop,
		SymbolBonus,
		SymbolHighPay,
		SymbolLowPay,
		CreditsRollup,
		TransitionBonus,
		Jackpot,
		LevelUp,
		HypeBurst,
		HypeTease,
		Features,
		Mission,
		BonusGame,
		CreditReward,
		ExtraSpinReward,
		XPReward,
		PegHit
	}
}
