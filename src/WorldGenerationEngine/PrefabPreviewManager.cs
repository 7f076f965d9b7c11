namespace WorldGenerationEngine
{
    /// <summary>Shows the generated prefabs in the world preview once ReadyToDisplay is set.</summary>
    public class PrefabPreviewManager
    {
        public static bool ReadyToDisplay;
    }
}
