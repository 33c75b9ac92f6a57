/*
 * Works out a variant number for each experiment from an id and the current app id, and lets
 * callers look variants up by experiment name. The first constructor merges regular and platform
 * experiments by name, computes and logs each variant, then passes the finished map to the shared
 * cache. The second constructor copies an existing map. A variant is 0 when the app is excluded by
 * the allow or deny lists, the fixed Value for fixed experiments, and otherwise a hash of id, name
 * and salt passed with Value to Util.ModBytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talvirio.Api;
using Talvirio.Api.Responses;
using UnityEngine;

namespace Talvirio
{
    public struct NetworkExperiments
    {
        /// <summary>
        /// Maps experiment name to variant. It is null in a default-constructed struct, which
        /// GetVariant and ExperimentNames check for.
        /// </summary>
        private readonly Dictionary<string, int> m_values;

        public NetworkExperiments(string rocketId, NetworkConfigResponse response)
        {
            var experiments = new Dictionary<string, NetworkConfigResponse.NetworkExperiment>();
            if (response.Experiments != null)
            {
                foreach (var e in response.Experiments)
                {
                    experiments[e.Name] = e;
                }
            }
            
            if (response.PlatformExperiments != null)
            {
                foreach (var e in response.PlatformExperiments)
                {
                    // This runs after the regular list, so a platform experiment replaces a
                    // regular one with the same name.
                    experiments[e.Name] = e;
                }
            }

            m_values = new Dictionary<string, int>();
            foreach (var kvp in experiments)
            {
                m_values[kvp.Key] = CalculateVariant(rocketId, kvp.Value);
                TalvirioCore.Log("Experiment: " + kvp.Key + " value: " + m_values[kvp.Key]);
            }
            
            //Update the cache to use the new ones 
            TalvirioCore.Cache.UpdateExperiments(m_values);
        }

        //Creates a readonly duplicate
        public NetworkExperiments(Dictionary<string, int> networkExperiments)
        {
            // Copies the entries, so later changes to the caller's dictionary do not reach this
            // instance.
            m_values = new Dictionary<string, int>(networkExperiments);
        }

        public int GetVariant(string experiment)
        {
            if (m_values != null && m_values.ContainsKey(experiment))
            {
                return m_values[experiment];
            }

            // An unknown name, or a default instance, reads as 0, the same value an excluded app
            // gets.
            return 0;
        }

        public List<string> ExperimentNames
        {
            // Builds a new list on each call, and an empty one for a default instance.
            get { return m_values != null ? m_values.Keys.ToList() : new List<string>(); }
        }

        private static int CalculateVariant(string rocketId, NetworkConfigResponse.NetworkExperiment experiment)
        {
            // A non-empty white list means the black list is never read. If both lists hold the
            // app id, the app is kept.
            if (experiment.WhiteList != null && experiment.WhiteList.Length > 0)
            {
                //WhiteList is present; white list takes precedence over black list
                if (Array.IndexOf(experiment.WhiteList, TalvirioCore.Config.AppId) < 0)
                {
                    return 0; //Not in white list
                }
            }
            else if (experiment.BlackList != null && experiment.BlackList.Length > 0)
            {
                //BlackList is present; No WhiteList
                if (Array.IndexOf(experiment.BlackList, TalvirioCore.Config.AppId) >= 0)
                {
                    return 0; //Found in black list
                }
            }
            
            // List exclusion is checked first, so a fixed experiment still returns 0 for an
            // excluded app.
            if (experiment.Type == NetworkConfigResponse.NetworkExperiment.ExperimentType.Fixed)
            {
                return experiment.Value;
            }

            // The key is id, then name, then optional salt; for example, id "a", name "b" and no
            // salt give "ab". This gives the same id a separate hash input for each experiment.
            var rocketBuilder = new StringBuilder(rocketId);
            rocketBuilder.Append(experiment.Name);
            if (!string.IsNullOrEmpty(experiment.Salt))
            {
                rocketBuilder.Append(experiment.Salt);
            }

            // For non-fixed experiments, Value serves as the modulus argument rather than the
            // result.
            return (int)Util.ModBytes(Util.HashString(rocketBuilder.ToString()), (uint) experiment.Value);
        }
    }
}
