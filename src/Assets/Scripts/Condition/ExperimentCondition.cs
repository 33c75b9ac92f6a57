/*
 * Passes when the user's variant for the named experiment is one of the allowed variants. The flag
 * chooses whether the variant comes from NetworkConfig.Experiments or from UserManager.
 */
using System;
using System.Collections.Generic;
using Talvirio;

public class ExperimentCondition : Condition
{
    public const string ConfigKey = "Experiment";

    public ExperimentCondition(string experimentName, HashSet<int> experimentVariants, bool networkExperiment)
    {
        ExperimentName = experimentName;
        ExperimentVariants = experimentVariants;
        NetworkExperiment = networkExperiment;
    }

    public string ExperimentName { get; private set; }

    public HashSet<int> ExperimentVariants { get; private set; }

    public bool NetworkExperiment { get; private set; }

    public override bool IsValid()
    {
        // Example: with allowed variants {1, 2}, a lookup returning 2 gives true and a lookup
        // returning 0 gives false.
        return (ExperimentVariants.Contains(NetworkExperiment ? NetworkConfig.Experiments.GetVariant(ExperimentName) : UserManager.Instance.GetExperiment(ExperimentName)));
    }
}
