using UnityEngine;

/// <summary>A behaviour that drives the LightLOD beside it.</summary>
public abstract class LightState : MonoBehaviour
{
	public float LODThreshold;

	protected LightLOD lightLOD;

	protected virtual void Awake()
	{
		lightLOD = GetComponent<LightLOD>();
	}

	/// <summary>Ends the state: the behaviour is switched off.</summary>
	public virtual void Kill()
	{
		enabled = false;
	}
}
