/// <summary>The world generation screen's preview of the generated maps.</summary>
public class XUiC_WorldGenerationPreview : XUiController
{
	public static XUiC_WorldGenerationPreview Instance;

	public bool IsOpen;

	/// <summary>Draws the preview from the generated maps; there is no screen here to draw on.</summary>
	public void GeneratePreview()
	{
	}
}
