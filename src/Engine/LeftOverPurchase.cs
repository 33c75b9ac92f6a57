/*
 * Holds a named purchase with its price and the resources it grants.
 */
using System.Collections.Generic;

namespace Engine
{
	public class LeftOverPurchase
	{
		public string Name { get; set; }
		public int Price { get; set; }
		public List<Resource> ResourceGrants { get; set; }
	}
}
