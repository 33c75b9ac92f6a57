using System;
using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// The one random source of the slot engine: reel stops, features and bonus outcomes draw from it.
	/// </summary>
	public static class SlotRandom
	{
		private static Random source = new Random();

		public static void Seed(int seed)
		{
			source = new Random(seed);
		}

		public static int Next(int maxExclusive)
		{
			return source.Next(maxExclusive);
		}

		public static int Next(int minInclusive, int maxExclusive)
		{
			return source.Next(minInclusive, maxExclusive);
		}

		public static double NextDouble()
		{
			return source.NextDouble();
		}

		public static bool Chance(double probability)
		{
			return probability > 0 && source.NextDouble() < probability;
		}

		/// <summary>Index of an item drawn in proportion to its weight (from random, else the engine source), -1 when no item has weight.</summary>
		public static int PickWeighted<T>(IList<T> items, Func<T, double> weight, Random random = null)
		{
			double total = 0;
			foreach (T item in items)
			{
				total += Math.Max(0, weight(item));
			}
			if (total <= 0)
			{
				return -1;
			}

			double roll = (random ?? source).NextDouble() * total;
			for (int i = 0; i < items.Count; i++)
			{
				double w = Math.Max(0, weight(items[i]));
				if (roll < w)
				{
					return i;
				}
				roll -= w;
			}

			for (int i = items.Count - 1; i >= 0; i--)
			{
				if (weight(items[i]) > 0)
				{
					return i;
				}
			}
			return -1;
		}
	}
}
