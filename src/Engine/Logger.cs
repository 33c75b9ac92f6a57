/*
 * Passes log messages to subscribed handlers.
 */
using System;

namespace Engine
{
	public static class Logger
	{
		public static event Action<string> LogHandlers;

		public static void Log(string message)
		{
			// With no subscribers, the message is dropped.
			if (LogHandlers != null)
			{
				LogHandlers(message);
			}
		}
	}
}
