/*
 * A threat level given both as a category and as a settable number.
 */
using MusicUtils.Enums;

namespace DynamicMusic
{
    public interface IThreatLevel
    {
        ThreatLevelType Category { get; }

        float Numeric { get; set; }
    }
}
