/// <summary>The world generation screen's preview of the generated maps.</summary>
public class XUiC_WorldGenerationPreview : XUiController
{
	public static XUiC_WorldGenerationPreview Instance;

	public bool IsOpen;

	public int PreviewsGenerated;

	public void GeneratePreview()
	{
		PreviewsGenerated++;
	}
}
