using DynamicMusic.Factories;

namespace DynamicMusic
{
    /// <summary>
    /// The player's dynamic music: what the HUD reads of it is the threat level tracker.
    /// </summary>
    public class DynamicMusicSystem
    {
        public ThreatLevelTracker ThreatLevelTracker { get; } = DynamicMusicComponentFactory.CreateThreatLevelTracker();
    }
}
