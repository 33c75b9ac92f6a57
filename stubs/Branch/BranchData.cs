// Stand-in for the Branch deep-link SDK's settings (BranchData): the game only lists it among its
// platform settings; no link is ever opened through Branch here.
public class BranchData
{
	public BranchData(string linkScheme, string branchKey)
	{
	}
}
