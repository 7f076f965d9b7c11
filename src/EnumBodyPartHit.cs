/// <summary>
/// Body parts that a hit can strike; the int value is sent to the animator as HitBodyPart.
/// </summary>
public enum EnumBodyPartHit
{
	None,
	Torso,
	Head,
	LeftUpperArm,
	LeftLowerArm,
	RightUpperArm,
	RightLowerArm,
	LeftUpperLeg,
	LeftLowerLeg,
	RightUpperLeg,
	RightLowerLeg
}
