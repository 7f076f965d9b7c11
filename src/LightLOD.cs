using UnityEngine;

/// <summary>A light that can be switched on and off; StateRate is how many state changes a light state makes a second.</summary>
public class LightLOD : MonoBehaviour
{
	public bool bSwitchedOn = true;

	public float StateRate = 1f;

	public void SwitchOnOff(bool _on)
	{
		bSwitchedOn = _on;
	}
}
