using System;
using System.Collections.Generic;
using System.Linq;
using Engine;

public class ResourceModule : IPackageModule
{

	protected List<Resource> m_resources;

	public ResourceModule(List<Resource> resources)
	{
		m_resources = resources;
	}

	public double GetGrantValue(string resourceName)
	{
		Resource r = m_resources.Find((Resource res) => res.Name == resourceName);
		if (r != null)
		{
			return r.Count;
		}
		return 0;
	}

	public virtual void Grant()
	{
		foreach (Resource r in m_resources)
		{
			if (RocketCardManager.Instance.ProcessRocketCardFromResourceGrant(r))
			{
				//This function will check to see if the r is a rocketcard configured to convert 
				//generics to a designated type, if so this function will return true and will 
				//Grant the appropriate rocketcard in place of the passed in resource.
			}
			else
			{
				UserManager.Instance.User.UpdateResource(r);
			}
		}
	}

	public Dictionary<string, object> SendStats()
	{
		return m_resources.ToDictionary(resource => resource.Name.ToLower(), resource => (object)resource.Count);
	}

	public List<Resource> CalculateResourceGrants()
	{
		return m_resources;
	}
}
