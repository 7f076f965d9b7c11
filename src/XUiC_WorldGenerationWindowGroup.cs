/// <summary>The world generation screen, when it is open the generator always generates.</summary>
public class XUiC_WorldGenerationWindowGroup : XUiController
{
	public static XUiC_WorldGenerationWindowGroup Instance;

	public bool IsOpen;
}
