using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// A change to the game's rules that a game event applies while it is active.
/// Config entries are objects whose "Type" is a subclass's ConfigKey; the other keys are its arguments.
/// </summary>
public abstract class Modifier
{
	static readonly Dictionary<string, Func<Dictionary<string, object>, Modifier>> Parsers = new Dictionary<string, Func<Dictionary<string, object>, Modifier>>
	{
		{ BonusXPModifier.ConfigKey, d => new BonusXPModifier(d["Machines"] as string, Convert.ToDouble(d["XPMultiplier"], CultureInfo.InvariantCulture)) },
		{ HourlyBonusModifier.ConfigKey, d => new HourlyBonusModifier(Convert.ToDouble(d["CooldownMultiplier"], CultureInfo.InvariantCulture), Convert.ToDouble(d["CreditsMultiplier"], CultureInfo.InvariantCulture)) },
		{ UnlockMachinesModifier.ConfigKey, d => new UnlockMachinesModifier(d["Machines"] as string) },
		{ PurchaseDialogModifier.ConfigKey, d => new PurchaseDialogModifier(d["Action"] as string) },
	};

	public static List<Modifier> ParseModifiers(List<object> config)
	{
		var modifiers = new List<Modifier>();
		foreach (object entry in config)
		{
			var properties = entry as Dictionary<string, object>;
			string type = properties != null && properties.ContainsKey("Type") ? properties["Type"] as string : null;
			if (type == null || !Parsers.ContainsKey(type))
			{
				Debug.LogError("Unknown modifier type: " + type);
				continue;
			}
			modifiers.Add(Parsers[type](properties));
		}
		return modifiers;
	}

	/// <summary>
	/// The modifier of type T of the active game event, or null.
	/// </summary>
	public static T GetActive<T>() where T : Modifier
	{
		GameEvent activeEvent = GameEventManager.Instance.ActiveEvent;
		return activeEvent == null ? null : activeEvent.Modifiers.OfType<T>().FirstOrDefault();
	}
}
