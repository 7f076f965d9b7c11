/*
 * Toggles a light on and off in a coroutine while the component is enabled, and puts back the
 * on/off state read in Awake when it is disabled or killed.
 */
using System.Collections;
using UnityEngine;

public class Blinking : LightState
{
	bool startStateOnOff;

	private bool switchedOn = true;

	private bool isBlinkRunning;

	bool isStarted;

	private Coroutine blinkRoutine;

	protected override void Awake ()
	{
		base.Awake();
		this.LODThreshold = 0.75f;
		// The state captured here is what OnDisable and Kill restore.
		startStateOnOff = lightLOD.bSwitchedOn;
		isStarted = true;
	}

	IEnumerator blink ()
	{
		isBlinkRunning = true;
		while (true)
		{
			switchedOn = !switchedOn;
			lightLOD.SwitchOnOff (switchedOn);
			// The wait is the reciprocal of StateRate, so a StateRate of 2 gives 0.5 seconds
			// between toggles.
			yield return new WaitForSeconds (1.0f / lightLOD.StateRate);
		}
	}

	public override void Kill ()
	{
		base.Kill();
		lightLOD.SwitchOnOff (startStateOnOff);
	}

	void OnEnable ()
	{
		blinkRoutine = base.StartCoroutine (blink());
	}

	void OnDisable ()
	{
		if (blinkRoutine != null)
		{
			base.StopCoroutine (blinkRoutine);
			blinkRoutine = null;
		}
		lightLOD.SwitchOnOff (startStateOnOff);
	}

}
