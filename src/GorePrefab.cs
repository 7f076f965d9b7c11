using UnityEngine;

/// <summary>On a gore prefab: restoreState says the gore is put back from a save, not newly cut.</summary>
public class GorePrefab : MonoBehaviour
{
	public bool restoreState;
}
