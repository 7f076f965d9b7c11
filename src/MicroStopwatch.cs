/*
 * A Stopwatch that can start when constructed; ResetAndRestart calls Restart.
 */
using System.Diagnostics;

public class MicroStopwatch : Stopwatch
{
	public MicroStopwatch()
	{
	}

	public MicroStopwatch(bool _start)
	{
		if (_start)
		{
			Start();
		}
	}

	public void ResetAndRestart()
	{
		Restart();
	}
}
