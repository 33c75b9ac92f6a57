/*
 * Holds a list of resources under the type name "Resource".
 */
using System;
using System.Collections.Generic;
using Engine;

public class ResourceDataObject : IModuleDataObject
{
	public const string Type = "Resource";

	public List<Resource> Resources { get; set; }

}
