/*
 * Holds one VIP point amount under the type name "VIPPoints".
 */
using System;

public class VIPPointDataObject : IModuleDataObject
{
	public const string Type = "VIPPoints";

	public float Amount { get; set; }
}
