/// <summary>A biome; BiomeColors and BiomeNames give each biome id's map colour and name.</summary>
public class BiomeDefinition
{
	/// <summary>
	/// Indexed by biome id (0 to 255) as 0xRRGGBB with no alpha; ids without an entry stay 0.
	/// </summary>
	public static uint[] BiomeColors = makeColors();

	public static string[] BiomeNames = makeNames();

	public string m_sBiomeName;

	private static uint[] makeColors()
	{
		uint[] colors = new uint[256];
		colors[1] = 0xFFFFFFu;
		colors[3] = 0x004000u;
		colors[5] = 0xFFE477u;
		colors[8] = 0xFFA800u;
		colors[9] = 0xBA00FFu;
		return colors;
	}

	private static string[] makeNames()
	{
		// Every slot is filled with an empty string first, so looking up an unnamed id gives ""
		// and never null.
		string[] names = new string[256];
		for (int i = 0; i < names.Length; i++)
		{
			names[i] = "";
		}
		names[1] = "snow";
		names[3] = "pine_forest";
		names[5] = "desert";
		names[8] = "wasteland";
		names[9] = "burnt_forest";
		return names;
	}
}
