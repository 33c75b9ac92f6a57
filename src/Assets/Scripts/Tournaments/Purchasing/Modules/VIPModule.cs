/*
 * Grants a fixed VIP point count with source "purchase"; value, stats and resource list all report
 * that amount under "VIPPoints".
 */
using System.Collections.Generic;
using Engine;

public class VIPModule : IPackageModule
{
	protected float m_points;

	public VIPModule (int points)
	{
		m_points = points;
	} 

	#region IPackageModule implementation

	public double GetGrantValue (string resourceName)
	{
		// Any other resource name yields 0, so only VIP points count here.
		return resourceName == "VIPPoints" ? this.m_points : 0; 
	}

	public void Grant ()
	{
		UserManager.Instance.AddVIPPoints (this.m_points, "purchase");
	}

	public Dictionary<string, object> SendStats ()
	{
		return new Dictionary<string, object>() { {"vippoints", this.m_points } };
	}

	public List<Resource> CalculateResourceGrants() {
		return new List<Resource>() 
		{
			new Resource() { Name = "VIPPoints", Count = m_points }
		};
	}	

	#endregion
}
