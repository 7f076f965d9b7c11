/// <summary>The debug menu that spawns entities.</summary>
public class XUiC_SpawnMenu : XUiController
{
	public static string ID = "spawnentitywindow";
}
