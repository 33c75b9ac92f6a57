// Stand-in for the Bugsnag crash reporter: notified errors are printed as warnings; nothing is sent.
using System;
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

	public static void Notify(Exception exception, string context)
	{
		Debug.LogWarning("Bugsnag: " + context + ": " + exception);
	}
}
