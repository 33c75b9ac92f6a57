using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// A class that takes <see cref="SpinResults"/> and converts their HypeHint information into a the correct HypeEffect
/// that will drive the visual anticipation. This should be used in-line with creation of <see cref="SpinResults"/>.
/// </summary>
public class HypeManager
{
	// Make sure to set these up after adding a new HypeEffect
	private static Dictionary<Engine.HypeType, Type> HypeMap = new Dictionary<HypeType, Type>() {
		{ HypeType.RespinSingle, typeof(RespinSingleHype) },
		{ HypeType.RespinAll,	 typeof(RespinAllHype)	},
		{ HypeType.SuperSpin,    typeof(SuperSpinHype)	},
		{ HypeType.SlowTease,    typeof(SlowTeaseHype)	},
	};

	private static Dictionary<HypeType, Type> SimpleHypeMap = new Dictionary<HypeType, Type>() {
		{ HypeType.SlowTease,    typeof(SimpleSlowTeaseHype)	},
		{ HypeType.SuperSpin,    typeof(SimpleSuperSpin)	},
		{ HypeType.AntPlusMinus, typeof(SimpleSuperAnticipation)	},
	};

	private static System.Random Rand = new System.Random();

	/// <summary>
	/// Generates a hype effect for the given SpinResult, if the experiment is enabled
	/// </summary>
	public HypeEffect CreateHypeForSpinResults(SpinResult spinResult, Engine.ISlotMachine slotMachine) {
		if( !CanHype(spinResult) ) {
			return null;
		}
		
		var hypeType = RollForHype(spinResult);
		if( hypeType.HasValue ) {
			return CreateHypeInstance(hypeType.Value, slotMachine, (spinResult.Winnings.Count > 0), spinResult);
		}
		
		return null;
	}

	public SimpleHypeEffect CreateHypeForSpinResults(SpinResult spinResult, SimpleMachineView machineView)
	{
		if (!CanHype(spinResult))
		{
			return null;
		}
		var hypeType = RollForHype(spinResult);
		if (hypeType.HasValue && SimpleHypeMap.ContainsKey(hypeType.Value))
		{
			var hypeEffect = (SimpleHypeEffect)System.Activator.CreateInstance(SimpleHypeMap[hypeType.Value]);
			hypeEffect.View = machineView;
			hypeEffect.Type = hypeType.Value;
			hypeEffect.Result = spinResult;
			return hypeEffect;
		}
		return null;
	}

	private bool CanHype(SpinResult spinResult) {
		
		// Make sure the result has a hype hint to process
		var hypeHint = spinResult.HypeHint;
		if( hypeHint == null || hypeHint.ChanceMap == null ) {
			return false;
		}
		
		// Check to see if the user is in the Hype experiment at all
		if( UserManager.Instance.GetExperiment("Hype") == User.ExperimentGroup.Control ) {
			return false;
		}
		
		return true;
	}
	
	private HypeType? RollForHype(SpinResult spinResult) {
		var hypeHint = spinResult.HypeHint;
		
		// Does a weighted random roll for which anticipation to select
		var randomValue = Rand.NextDouble();
		var sum = 0.0;
		foreach( var value in HypeTypeHelper.AllTypes() ) {
			if( hypeHint.ChanceMap.ContainsKey (value) ) {
				var addition = hypeHint.ChanceMap[value];
				if( randomValue < addition + sum ) {
					return value;
				}
				sum += addition;
			}
		}
		
		return null; // No hype chosen
	}
	
	private HypeEffect CreateHypeInstance(HypeType hypeType, ISlotMachine slotMachine, bool isHit, SpinResult spinResult) {
		if( !HypeMap.ContainsKey(hypeType) ) {
			throw new Exception("Could not find hype type " + hypeType.ToString() + " inside HypeManager's HypeMap. This makes sure the hype behavior is defined");
		}
		
		var hypeInstance = (HypeEffect)System.Activator.CreateInstance(HypeMap[hypeType]);
		hypeInstance.Type = hypeType;
		hypeInstance.Machine = slotMachine; // This is needed for the slot to fake simulations to find respin stops
		hypeInstance.SlotConfig = slotMachine.Config;
		hypeInstance.IsHit = isHit;
		hypeInstance.Result = spinResult;
		return hypeInstance;
	}
}
