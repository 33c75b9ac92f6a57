// Stand-in for the Bugsnag crash reporter: notified errors are recorded in Notified and printed as
// warnings; nothing is sent.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Bugsnag
{
	public enum LogSeverity
	{
		Log,
		Warning,
		Error,
		Exception,
	}

	public static readonly List<string> Notified = new List<string>();

	public static void Notify(Exception exception, string context)
	{
		string report = context + ": " + exception;
		Notified.Add(report);
		Debug.LogWarning("Bugsnag: " + report);
	}
}
