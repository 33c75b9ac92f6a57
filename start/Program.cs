using System;

// The host's part of Unity: reads commands from standard input and drives the stand-in engine.
public static class Program
{
	public static int Main(string[] args)
	{
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			if (line.Trim() == "quit")
			{
				break;
			}
		}
		return 0;
	}
}
