/*
 * Carries one action string for a purchase dialog, under the config key PurchaseDialog.
 */
using System;

public class PurchaseDialogModifier: Modifier
{
	public const string ConfigKey = "PurchaseDialog";
	public string Action = string.Empty;

	public PurchaseDialogModifier(string action)
	{
		Action = action;
	}
}
