/*
 * Defines the step objects that a slot controller queues for win summaries, bonus triggers,
 * experience grants, dialogs and sticky-symbol changes. Each type derives from SlotAnimation and
 * only sets values in its constructor; none of them plays anything itself. The shared values give
 * each step a Duration (several dialog steps use -1), a UILockTime for input, and the CanLoop,
 * Mandatory and BlockSecondaryUI flags. A subclass constructor runs after the base one, so it
 * overrides the base defaults.
 */
using System.Collections.Generic;
using Engine;

public class SlotAnimation
{
	/// <summary>
	/// The defaults are loopable, not mandatory, zero duration, no notification text and no UI
	/// lock, and every subclass starts from these values.
	/// </summary>
	public SlotAnimation()
	{
		RanOnce = false;
		Mandatory = false;
		BlockSecondaryUI = false;
		CanLoop = true;
		Duration = 0;
		Notif = null;
		UILockTime = 0;
	}
	public bool RanOnce { get; set; }
	public bool CanLoop { get; set; }
	public bool Mandatory{ get; set; }
	public bool BlockSecondaryUI{ get; set; }
	public float Duration { get; set; }
	public string Notif { get; set; }
	public float UILockTime{ get; set; }
}

public class WinningLineAnimation : SlotAnimation
{
	public WinningLineAnimation(WinningLine line, double betAmount, User user)
	{
		Line = line;
		// Reward is the Count of what Payout.GetScaledPayout returns for this bet, this user and
		// the line's own Multiplier.
		Reward = Line.Payout.GetScaledPayout(betAmount, user, line.Multiplier).Count;
		// For example, a payout with Count 3 on a symbol named Cherry and a Reward of 150 gives "3
		// x Cherry pays 150!".
		Notif = Line.Payout.Count + " x " + Line.Payout.Symbol.Name + " pays " + Reward + "!";
		Duration = 1.5f;
	}
	
	
	public WinningLine Line{ get; set; }
	public double Reward{ get; set; }
}

public class AllWinningLinesAnimations : SlotAnimation
{
	/// <summary>
	/// The summary starts at 2 seconds with no UI lock and looping off. The big-win tier checks
	/// below may then lengthen both Duration and UILockTime.
	/// </summary>
	public AllWinningLinesAnimations(List<WinningLine> lines, List<WinningScatter> scatters, double totalWinnings, bool deltas, BigWinType bigWin, string winSound, bool quickBigWinAnimation)
	{
		Reward = totalWinnings;
		WinSound = winSound;
		Lines = lines;
		Scatters = scatters;
		Duration = 2f;
		Deltas = deltas;
		CanLoop = false;
		BigWin = bigWin;
		QuickBigWinAnimation = quickBigWinAnimation;
		
		// This check stands apart from the chain below. A FiveOfAKind win gets 4 seconds, and no
		// later branch matches FiveOfAKind, so it keeps them unless QuickBigWinAnimation is set.
		if(BigWin == BigWinType.FiveOfAKind)
		{
			float duration= 4;
			Duration = duration;
			UILockTime = duration;
		}
		
		// The quick flag overrides every tier, including no big win at all. With it set, the step
		// lasts 2 seconds and locks the UI for 0.5 seconds. Without it and with no big win,
		// Duration stays 2 and UILockTime stays 0.
		if(QuickBigWinAnimation)
		{
			Duration = 2; 
			UILockTime = 0.5f;
		}
		
		else if(bigWin == BigWinType.BigWin)
		{
			// BigWin, MegaWin and EpicWin lock the UI for the whole animation, which lasts 4, 6
			// and 7.68 seconds.
			float duration= 4;
			Duration = duration;
			UILockTime = duration;
		}
		else if(BigWin == BigWinType.MegaWin)
		{
			float duration= 6;
			Duration = duration;
			UILockTime = duration;
		}
		else if(BigWin == BigWinType.EpicWin)
		{
			float duration= 7.68f;
			Duration = duration;
			UILockTime = duration;
		}
	}
	
	
	public List<WinningLine> Lines{ get; set; }
	public List<WinningScatter> Scatters{ get; set; }
	public double Reward{ get; set; }
	public bool Deltas{ get; set; }
	public BigWinType BigWin{ get; set; }
	public string WinSound{ get; set; }
	
	public bool QuickBigWinAnimation { get; set; }
}

	public class WinningScatterAnimation : SlotAnimation
{
	public WinningScatterAnimation(WinningScatter scatter, double betAmount, User user)
	{
		Scatter = scatter;
		// This works like the line animation, but the payout is scaled with a fixed multiplier of
		// 1 instead of a line multiplier.
		Reward = Scatter.Payout.GetScaledPayout(betAmount, user, 1).Count;
		Notif = Scatter.Payout.Count + " x " + Scatter.Payout.Symbol.Name + " pays " + Reward + "!";
		Duration = 1.5f;
	}
	
	
	public WinningScatter Scatter{ get; set; }
	public double Reward{ get; set; }
}

public class BonusSymbolTriggeredAnimation : SlotAnimation
{
	public BonusSymbolTriggeredAnimation(Symbol symbol)
	{
		Symbol = symbol;
		Duration = 3;
	}
	
	public Symbol Symbol{ get; set; }
	
}

public class BonusSymbolSetTriggeredAnimation : SlotAnimation
{
	public BonusSymbolSetTriggeredAnimation(List<Symbol> symbols)
	{
		SetSymbols = symbols;
		Duration = 3;
	}
	
	public List<Symbol> SetSymbols{ get; set; }
	
}

public class BonusFragmentGrantedAnimation : SlotAnimation
{
	public BonusFragmentGrantedAnimation(float duration)
	{
		// This step is mandatory and locks the UI for the whole given duration. The trade
		// animation below uses the same duration but locks the UI for only 0.5 seconds.
		CanLoop = false;
		Duration = duration;
		Mandatory = true;
		UILockTime = duration;
	}
}

public class BonusFragmentTradeAnimation : SlotAnimation
{
	public BonusFragmentTradeAnimation(float duration)
	{
		CanLoop = false;
		Duration = duration;
		UILockTime = 0.5f;
	}
}

public class BonusFragmentResetAnimation : SlotAnimation
{
	public BonusFragmentResetAnimation(float duration)
	{
		Duration = duration;
		CanLoop = false;
		Mandatory = true;
		UILockTime = duration;
	}
}

public class BonusFragmentGrantExpAnimation : SlotAnimation
{
	public BonusFragmentGrantExpAnimation()
	{
		// Duration stays at the default 0, and only a 0.5 second UI lock is set. The constructor
		// leaves the payload properties unset.
		CanLoop = false;
		UILockTime = 0.5f;
	}
	public Winning Winning{ get; set; }
	public double Count{ get; set; }
	public double FromBetAmount{ get; set; }
	public bool TriggerExpBar{ get; set; }
}

public class SpinExpGrantAnimation : SlotAnimation
{
	public SpinExpGrantAnimation()
	{
		// Duration stays 0 and there is no UI lock; the constructor only turns looping off.
		CanLoop = false;
	}
}

public class ExpGrantAnimation : SlotAnimation
{
	public ExpGrantAnimation()
	{
		CanLoop = false;
		UILockTime = 0.5f;
	}
	public WinningIndependantScatter Item{ get; set; }
	public double Count{ get; set; }
	public double FromBetAmount{ get; set; }
	public bool TriggerExpBar{ get; set; }
	public bool DoubleExp{ get; set; }
}

public class ShowStaticDialogAnimation : SlotAnimation
{
	public ShowStaticDialogAnimation(string name)
	{
		DialogName = name;
		CanLoop = false;
		Duration = 3;
		UILockTime = 3;
	}
	public string DialogName{ get; set; }
}

public class ShowLevelUpDialogAnimation : SlotAnimation
{
	public ShowLevelUpDialogAnimation()
	{
		// Duration -1 is used here, in the other dialog steps below and in WaitForBlockingDialog,
		// in place of a length in seconds. Level and the new-bet values are not set here.
		CanLoop = false;
		Duration = -1;
	}
	public Level Level{ get; set; }
	public bool HasNewBet { get; set; }
	public double NewBet { get; set; }
}

public class ShowSaleDialogAnimation : SlotAnimation
{
	public ShowSaleDialogAnimation()
	{
		CanLoop = false;
		Duration = -1;
	}
}

public class ShowMachineLevelUpDialogAnimation : SlotAnimation
{
	public ShowMachineLevelUpDialogAnimation()
	{
		Duration = -1;
		Mandatory = true;
		CanLoop = false;
	}
	public string MachineName { get; set; }
	public MachineLevelUp LevelUp { get; set; }
	public int Rarity { get; set; }
}

public class ShowMachineLevelUpDooberAnimation : SlotAnimation
{
	public ShowMachineLevelUpDooberAnimation()
	{
		// Unlike the dialog steps, this has a fixed length of 1 second. It sets Mandatory to
		// false, which is the same as the base default.
		Duration = 1;
		Mandatory = false;
		CanLoop = false;
	}
	public MachineLevelUp LevelUp { get; set; }
}

public class ShowHighRollerUnlockAnimation : SlotAnimation
{
	public ShowHighRollerUnlockAnimation()
	{
		Duration = -1;
		Mandatory = true;
		CanLoop = false;
	}
	public HighRollerConfig Config { get; set; }
}

public class ShowAchievementCompletedAnimation: SlotAnimation
{
	public ShowAchievementCompletedAnimation()
	{
		Duration = -1;
		Mandatory = true;
		CanLoop = false;
	}
	
	public Engine.Config.Achievement Achievement{ get; set; }
}

public class ShowAchievementTierCompletedAnimation: SlotAnimation
{
	public ShowAchievementTierCompletedAnimation()
	{
		Duration = -1;
		Mandatory = true;
		CanLoop = false;
	}
	
	public Engine.Config.AchievementGroupReward AchievementReward{ get; set; }
}

public class WaitForBlockingDialog : SlotAnimation
{
	public WaitForBlockingDialog()
	{
		CanLoop = false;
		Duration = -1;
	}
}

public class ShowFreeSpinSummaryDialogAnimation : SlotAnimation
{
	public ShowFreeSpinSummaryDialogAnimation()
	{
		CanLoop = false;
		Duration = 2;
	}
	public double TotalWinnings { get; set; }
}

public class SpacerAnimation : SlotAnimation
{
	public SpacerAnimation(float time)
	{
		CanLoop = false;
		Duration = time;
	}
}

public class DoubleExpBannerAnimation : SlotAnimation
{
	public DoubleExpBannerAnimation()
	{
		CanLoop = false;
		Duration = 1.5f;
	}
}

public class ApplyStickySymbolsAnimation : SlotAnimation
{
	public ApplyStickySymbolsAnimation()
	{
		CanLoop = false;
		Mandatory = true;
		Duration = 1;
		UILockTime = 1;
	}
	
	/// <summary>
	/// This is a public field, not a property. The constructor does not set it, so it stays null
	/// until something assigns it.
	/// </summary>
	public List<StickySymbolBuff> Stickies;
}

public class LockStickySymbolsAnimation : SlotAnimation
{
	public LockStickySymbolsAnimation()
	{
		CanLoop = false;
		Mandatory = true;
		// This step is mandatory but has zero length and no UI lock, while the apply and update
		// sticky steps each take 1 second.
		Duration = 0;
		UILockTime = 0;
	}
	
	public List<StickySymbolBuff> Stickies;
}

public class UpdateStickySymbolsAnimation : SlotAnimation
{
	public UpdateStickySymbolsAnimation()
	{
		CanLoop = false;
		Mandatory = true;
		Duration = 1;
		UILockTime = 1;
	}
	
	public List<StickySymbolBuff> Stickies;
}

public class SwapSymbolAnimation : SlotAnimation
{
	public SwapSymbolAnimation(List<SymbolWithPosition> targets)
	{
		Targets = targets;
		CanLoop = false;
		// The length grows with the number of targets: 5 targets give 2 + 0.2 * 5 = 3 seconds, and
		// the UI is locked for the same time. A null list throws here.
		Duration = 2 + .2f * targets.Count;
		UILockTime = Duration;
	}
	
	public List<SymbolWithPosition> Targets{ get; set; }
}

public class ReplaySpinAnimation : AllWinningLinesAnimations
{
	/// <summary>
	/// The base constructor runs first and sets the tier-based timing, which this constructor then
	/// replaces entirely.
	/// </summary>
	public ReplaySpinAnimation(List<WinningLine> lines, List<WinningScatter> scatters, double totalWinnings, bool deltas, BigWinType bigWin, string winSound, bool quickBigWinAnimation, Spin spinData, int replays)
		:base(lines, scatters, totalWinnings, deltas, bigWin, winSound, quickBigWinAnimation)
	{
		CanLoop = false;
		// The length is 2 seconds, plus 5.25 per replay, plus 4. For example, 3 replays give 2 +
		// 15.75 + 4 = 21.75 seconds, all of it UI-locked, mandatory and blocking secondary UI.
		Duration = 2 + replays * 5.25f + 4;
		UILockTime = Duration;
		Mandatory = true;
		BlockSecondaryUI = true;
		SpinData = spinData;
		Replays = replays;
	}
	
	public Spin SpinData;
	public int Replays;
}
