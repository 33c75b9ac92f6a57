/*
 * Lists every HypeType value, from RespinSingle to AntPlusMinus, in value order.
 */
using System;
using System.Collections.Generic;

namespace Engine
{
	public static class HypeTypeHelper
	{
		public static IEnumerable<HypeType> AllTypes()
		{
			return (HypeType[])Enum.GetValues(typeof(HypeType));
		}
	}
}
