/*
 * Combines several package modules into one: queries are summed, grants run in list order, and
 * stats and resource lists are merged by key or name.
 */
using System.Collections.Generic;
using System.Linq;

public class PackageModuleList : IPackageModule
{
    protected List<IPackageModule> m_modules;

    public PackageModuleList(List<IPackageModule> modules)
    {
        m_modules = modules;
    }

    #region IPackageModule members
    /// <summary>
    /// Example: a currency module with 500 Credits plus a piggy-bank module holding 200 gives 700
    /// for "Credits".
    /// </summary>
    public double GetGrantValue(string resourceName)
    {
        return m_modules.Sum(module =>
        {
            return module.GetGrantValue(resourceName);
        });
    }

    public void Grant()
    {
        foreach (IPackageModule module in m_modules)
        {
            module.Grant();
        }
    }

    /// <summary>
    /// A duplicate key with a numeric new value is summed as double, so credits 100 and 50 give
    /// 150.0; a non-numeric duplicate keeps the first value and logs an error. Every module's
    /// SendStats is still called, so each module's tracking side effects happen.
    /// </summary>
    public Dictionary<string, object> SendStats()
    {
        Dictionary<string, object> stats = new Dictionary<string, object>();

        foreach (IPackageModule module in m_modules)
        {
            Dictionary<string, object> moduleStat = module.SendStats();

            foreach (KeyValuePair<string, object> kvp in moduleStat)
            {
                if (stats.ContainsKey(kvp.Key))
                {
                    if (kvp.Value is float || kvp.Value is int || kvp.Value is double)
                    {
                        double val1 = System.Convert.ToDouble(stats[kvp.Key]);
                        double val2 = System.Convert.ToDouble(kvp.Value);

                        stats[kvp.Key] = val1 + val2;
                    }
                    else
                    {
                        UnityEngine.Debug.LogError("Attempted to replace existing stat (key: " + kvp.Key + ", value: " + stats[kvp.Key] + ") with new value: " + kvp.Value);
                    }
                }
                else
                {
                    stats.Add(kvp.Key, kvp.Value);
                }
            }
        }
        return stats;
    }

    /// <summary>
    /// Each resource is copied before merging, so summing counts into the result never changes the
    /// objects the modules returned; same-named resources collapse into one entry.
    /// </summary>
    public List<Engine.Resource> CalculateResourceGrants()
    {
        Dictionary<string, Engine.Resource> resourceGrants = new Dictionary<string, Engine.Resource>();

        foreach (IPackageModule module in m_modules)
        {
            List<Engine.Resource> moduleGrants = module.CalculateResourceGrants();

            foreach (Engine.Resource resource in moduleGrants)
            {
                Engine.Resource trueResource = new Engine.Resource()
                {
                    Name = resource.Name,
                    Count = resource.Count
                };

                if (resourceGrants.ContainsKey(trueResource.Name))
                {
                    resourceGrants[trueResource.Name].Count += trueResource.Count;
                }
                else
                {
                    resourceGrants.Add(trueResource.Name, trueResource);
                }
            }
        }

        return resourceGrants.Values.ToList();
    }
    #endregion
}
