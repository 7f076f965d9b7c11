using UnityEngine;

/// <summary>The held item's offset from the gun joint, by item hold type.</summary>
public class AnimationGunjointOffsetData
{
	public struct GunjointOffset
	{
		public Vector3 position;

		public Vector3 rotation;
	}

	public static GunjointOffset[] AnimationGunjointOffset = new GunjointOffset[64];
}
