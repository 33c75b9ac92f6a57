using System.Collections.Generic;
using Engine;

// One part of what a purchase package grants.
public interface IPackageModule
{
	double GetGrantValue(string resourceName);

	void Grant();

	Dictionary<string, object> SendStats();

	List<Resource> CalculateResourceGrants();
}
