using UnityEngine;

/// <summary>Counts down a number of seconds of game time.</summary>
public class CountdownTimer
{
	private readonly float seconds;

	private float endTime;

	public CountdownTimer(float _seconds, bool _start = true)
	{
		seconds = _seconds;
		endTime = _start ? Time.time + _seconds : float.MaxValue;
	}

	public bool HasPassed()
	{
		return Time.time >= endTime;
	}

	public void ResetAndRestart()
	{
		endTime = Time.time + seconds;
	}
}
