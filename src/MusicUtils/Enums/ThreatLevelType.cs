/*
 * Four threat levels, Exploration to Combat, valued 0 to 3 in order.
 */
namespace MusicUtils.Enums
{
    public enum ThreatLevelType
    {
        Exploration,
        Suspense,
        CombatReady,
        Combat
    }
}
