/// <summary>
/// A tier pairing a credit cutoff with a bet contribution fraction.
/// </summary>
public class PiggyBankContribution
{
    public double Cutoff;
    public double Percentage; 
}
