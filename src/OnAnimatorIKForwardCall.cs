using UnityEngine;

/// <summary>Sits beside the animator and hands its IK pass on to the avatar controller.</summary>
public class OnAnimatorIKForwardCall : MonoBehaviour
{
	public IOnAnimatorIKCallback Callback;

	private void OnAnimatorIK(int _layerIndex)
	{
		if (Callback != null)
		{
			Callback.OnAnimatorIK(_layerIndex);
		}
	}
}
