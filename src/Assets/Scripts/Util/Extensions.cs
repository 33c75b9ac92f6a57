/*
 * Independent extension helpers over lists, resources, arrays, game objects and integers. The only
 * state they share is the shuffle's random generator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

public static class Extensions
{
	/// <summary>
	/// A single generator shared by every shuffle, so calls in quick succession draw from one
	/// sequence rather than from new, alike-seeded generators.
	/// </summary>
	private static readonly System.Random ShuffleRandom = new System.Random();

	// Fisher-Yates, in place.
	public static void Shuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			// j is drawn from 0..i inclusive, so an element may stay in place. With 3 items, i
			// runs 2 then 1, giving 3 × 2 = 6 equally likely orders.
			int j = ShuffleRandom.Next(i + 1);
			T swap = list[i];
			list[i] = list[j];
			list[j] = swap;
		}
	}

	public static List<Resource> DeepCopy(this List<Resource> resources)
	{
		// Builds new Resource objects with the same name and count, so changing the copy leaves
		// the source list's entries untouched.
		return resources.Select(r => new Resource { Name = r.Name, Count = r.Count }).ToList();
	}

	public static double SumResource(this IEnumerable<Resource> resources, string name)
	{
		// Adds the counts of every entry with that name, and gives 0 when none match.
		return resources.Where(r => r.Name == name).Sum(r => r.Count);
	}

	// The components of the object and of all its children, active or not.
	public static T[] GetAllComponentsInChildren<T>(this GameObject gameObject)
	{
		return gameObject.GetComponentsInChildren<T>(true);
	}

	public static int IndexOf<T>(this T[] array, T value)
	{
		return Array.IndexOf(array, value);
	}

	// 1 -> "1st", 2 -> "2nd", 11 -> "11th", 23 -> "23rd".
	public static string Ordinal(this int number)
	{
		// For 112, lastTwo is 12, so the teen check keeps "th" (112th). For 122, lastTwo is 22 and
		// the last digit is 2, giving 122nd.
		int lastTwo = number % 100;
		string suffix = "th";
		if (lastTwo < 11 || lastTwo > 13)
		{
			switch (number % 10)
			{
				case 1:
					suffix = "st";
					break;
				case 2:
					suffix = "nd";
					break;
				case 3:
					suffix = "rd";
					break;
			}
		}

		return number + suffix;
	}
}
