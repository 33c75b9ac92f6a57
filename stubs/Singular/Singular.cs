// Stand-in for the Singular attribution SDK: revenue events and pauses are recorded in Events and
// printed; nothing is sent.
using System.Collections.Generic;
using UnityEngine;

public class Singular
{
	public static readonly Singular Instance = new Singular();

	public readonly List<string> Events = new List<string>();

	public void TrackRevenue(string productId, int quantity, double revenue)
	{
		Record("revenue " + productId + " x" + quantity + " " + revenue);
	}

	public void OnApplicationPause(bool paused)
	{
		Record(paused ? "pause" : "resume");
	}

	void Record(string e)
	{
		Events.Add(e);
		Debug.Log("Singular: " + e);
	}
}
