/*
 * Tracks which configured piggy bank is currently on offer and how much of each bet flows into it.
 * A lazily created shared instance holds the PiggyBank list. The current bank is found by matching
 * names against purchase packages on "PiggyBankPage", and the current package's Credits grant
 * picks the contribution tier. OnBet adds that fraction of the bet to the user's
 * MoneyInThePiggyBank.
 */
using System.Collections.Generic;
using Engine;

/// <summary>
/// The Piggy bank needs to be reset after purchasing from the Piggy bank.
/// The logic in UserManager that will calculate how much should be contributed 
/// to the piggy bank will not work if we don't reset the piggy bank after a purchase.
/// </summary>
public class PiggyBankManager
{
    public PiggyBankManager()
    {
        PiggyBanks = new List<PiggyBank>();
    }
	protected static PiggyBankManager instance = null;
	public static PiggyBankManager Instance
	{
		get
		{
			// Created on first access; the null-coalescing assignment is not guarded against
			// concurrent first calls.
			return instance??(instance = new PiggyBankManager());
		}
	}

    public List<PiggyBank> PiggyBanks { get; private set; }
    /// <summary>
    /// After this, the name lookups find nothing, so the current bank is null and contributions are
    /// zero until banks are added again.
    /// </summary>
    public void ResetPiggyBanks() {
        PiggyBanks = new List<PiggyBank>();
    }

    public PiggyBank GetCurrentPiggyBank()
    {
        PiggyBank currentPiggyBank = null;
        PurchasePackage pigPackage = GetCurrentPiggyBankPackage();
        if (pigPackage != null) {
            currentPiggyBank = PiggyBanks.Find(b => b.Name == pigPackage.Name);
        }
        return currentPiggyBank;
    }

    /// <summary>
    /// Returns the first package the user can still buy. A limit of -1 means unlimited, an unbought
    /// bank needs a nonzero limit, and a bought one needs fewer purchases than its limit. Every
    /// listed package needs a PiggyBank of the same name, or tmpPB is null and this throws.
    /// </summary>
    public PurchasePackage GetCurrentPiggyBankPackage() {
        Engine.User user = UserManager.Instance.User;
        PurchasePackage currentPackage = null;
        List<PurchasePackage> pigPackages = PlatformConstants.PurchaseManager.GetPackagesForPage("PiggyBankPage"); //from our purchase package definitions on remote config...
        if (pigPackages.Count > 0) {
            foreach (PurchasePackage package in pigPackages)
            {
                PiggyBank tmpPB = PiggyBanks.Find(b => b.Name == package.Name);
                if (user.PiggyBanksPurchased.ContainsKey(tmpPB.Name))
                {
                    if (tmpPB.PurchaseLimit > user.PiggyBanksPurchased[tmpPB.Name] || tmpPB.PurchaseLimit == -1)
                    {
                        currentPackage = package;
                        break;
                    }
                }
                else if (tmpPB.PurchaseLimit != 0)
                {
                    currentPackage = package;
                    break;
                }
            }
        }
        return currentPackage;
    }

    public void OnBet(double bet)
    {
        if (UserManager.Instance.GetExperiment("PiggyBank") == 1)
        {
            double contributionAmount = CalculateContribution(bet);

            // For example, a bet of 200 at a 0.05 contribution adds 10.
            UserManager.Instance.User.MoneyInThePiggyBank += contributionAmount;
        }
    }

    public double CalculateContribution(double bet) {
        return bet * CalculateContributionPercent();
    }

    public double CalculateContributionPercent() {
        double piggyBankPercentage = 0;
        PiggyBank currentPiggyBank = GetCurrentPiggyBank();
        if (currentPiggyBank != null)
        {
            PurchasePackage pigPackage = GetCurrentPiggyBankPackage();
            // Tiers are checked in list order. The first tier whose Cutoff exceeds the package's
            // Credits grant, or whose Cutoff is negative, supplies the fraction. For example, with
            // tiers (1000, 0.05) and (-1, 0.02), a 5000-credit grant gives 0.02.
            foreach (PiggyBankContribution pbContribution in currentPiggyBank.PiggyBankContributions)
            {
                if (pigPackage.GetGrantValue("Credits") < pbContribution.Cutoff || pbContribution.Cutoff < 0)
                {
                    piggyBankPercentage = pbContribution.Percentage;
                    break;
                }
            }
        }
        return piggyBankPercentage;
    }

    public bool IsPiggyBankFull() {
        double contrPercent = CalculateContributionPercent();
        // The bank counts as full when no contribution applies: either there is no current bank or
        // no tier matched.
        return UnityEngine.Mathf.Approximately((float)contrPercent, 0);
    }
}
