/// <summary>
/// A single method that takes an animator layer index, matching the signature of Unity's
/// OnAnimatorIK.
/// </summary>
public interface IOnAnimatorIKCallback
{
	void OnAnimatorIK(int _layerIndex);
}
