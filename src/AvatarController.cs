using UnityEngine;

/// <summary>Drives an entity's animator. hitTag and stunTag are the animator state tags of hit and stun states.</summary>
public abstract class AvatarController : MonoBehaviour
{
	public static int hitTag = Animator.StringToHash("Hit");

	public static int stunTag = Animator.StringToHash("Stun");
}
