/*
 * Writes info and error lines to standard output, prefixed with INF or ERR.
 */
using System;

public static class Log
{
	public static void Out(string _s)
	{
		Console.WriteLine("INF " + _s);
	}

	public static void Error(string _s)
	{
		Console.WriteLine("ERR " + _s);
	}
}
