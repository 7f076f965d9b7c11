/// <summary>
/// Chunk provider kinds; the member's name is written as text into main.ttw.
/// </summary>
public enum EnumChunkProviderId
{
	Disc,
	ChunkDataDriven
}
