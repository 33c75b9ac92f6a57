/*
 * Builds piggy-bank definitions from parsed configuration dictionaries. ParsePiggyBanks turns each
 * list entry into a PiggyBank, whose constructor reads the name, image name, purchase limit and
 * the contribution tiers under "Contribution".
 */
using Parse;
using System;
using System.Collections.Generic;

public class PiggyBank
{
    public string Name { get; private set; }
    public string ImgName { get; private set; }
    public int PurchaseLimit { get; private set; }
    public List<PiggyBankContribution> PiggyBankContributions { get; private set; }

    public PiggyBank(Dictionary<string, object> value)
    {
        Name = value["Name"] as string;
        ImgName = value["ImgName"] as string;
        PurchaseLimit = Convert.ToInt32(value["PurchaseLimit"]);

        PiggyBankContributions = new List<PiggyBankContribution>();
        List<object> contributions = value["Contribution"] as List<object>;
        // A missing or non-list "Contribution" value leaves contributions null, and the foreach
        // then throws; each element must also be a Dictionary<string, object>, or the loop's cast
        // throws.
        foreach (Dictionary<string, object> contribution in contributions) {
            // Percentage arrives as a whole-number percent and is stored as a fraction, so 25
            // becomes 0.25.
            PiggyBankContribution pbc = new PiggyBankContribution()
            {
                Cutoff = Convert.ToDouble(contribution["Cutoff"]),
                Percentage = Convert.ToDouble(contribution["Percentage"]) / 100
            };
            PiggyBankContributions.Add(pbc);
        }
    }

    public static List<PiggyBank> ParsePiggyBanks(List<object> config) {
        List<PiggyBank> parsedPiggyBanks = new List<PiggyBank>();
        foreach (object rawData in config)
        {
            // A non-dictionary entry becomes null here, and the constructor then throws when
            // indexing it.
            Dictionary<string, object> jsonObject = rawData as Dictionary<string, object>;
            parsedPiggyBanks.Add(new PiggyBank(jsonObject));
        }        
        return parsedPiggyBanks;
    }
}
