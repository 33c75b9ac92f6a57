// Stand-in for the Adjust SDK (com.adjust.sdk): tracked events are recorded in Adjust.TrackedEvents and
// printed; nothing is sent.
using System.Collections.Generic;
using UnityEngine;

namespace com.adjust.sdk
{
	public static class Adjust
	{
		public static readonly List<AdjustEvent> TrackedEvents = new List<AdjustEvent>();

		/// <summary>
		/// A null event throws here, whereas the Adjust Unity SDK logs a message and ignores it.
		/// </summary>
		public static void trackEvent(AdjustEvent adjustEvent)
		{
			TrackedEvents.Add(adjustEvent);
			Debug.Log("Adjust: event " + adjustEvent.eventToken + (adjustEvent.currency != null ? " revenue " + adjustEvent.revenue + " " + adjustEvent.currency : ""));
		}
	}

	public class AdjustEvent
	{
		public AdjustEvent(string eventToken)
		{
			this.eventToken = eventToken;
		}

		public string eventToken { get; private set; }

		public double revenue { get; private set; }

		public string currency { get; private set; }

		public void setRevenue(double amount, string currency)
		{
			revenue = amount;
			this.currency = currency;
		}
	}
}
