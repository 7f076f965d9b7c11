namespace WorldGenerationEngine
{
    /// <summary>Town name source held by the generation rules; no code in this project asks it for a name yet.</summary>
    public class RandomTownNameGenerator
    {
    }
}
