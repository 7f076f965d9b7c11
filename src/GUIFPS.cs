using UnityEngine;

/// <summary>Shows frames per second while enabled.</summary>
public class GUIFPS : MonoBehaviour
{
	public bool bEnabled;

	private void OnGUI()
	{
		if (bEnabled)
		{
			GUI.Label(new Rect(5f, 5f, 100f, 20f), (1f / Time.deltaTime).ToString("0") + " FPS");
		}
	}
}
