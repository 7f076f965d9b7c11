using UnityEngine;

/// <summary>Lets the animator's root motion move the entity.</summary>
public class AvatarRootMotion : MonoBehaviour
{
	private AvatarController controller;

	private Animator anim;

	public void Init(AvatarController _controller, Animator _anim)
	{
		controller = _controller;
		anim = _anim;
	}
}
