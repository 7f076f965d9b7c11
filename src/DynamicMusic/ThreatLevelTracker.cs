/*
 * Reports a threat level's category and number together with enemy counts, all formatted by
 * ToString.
 */
using MusicUtils.Enums;

namespace DynamicMusic
{
    /// <summary>
    /// Holds the player's threat level and the counts of enemies around it.
    /// </summary>
    public class ThreatLevelTracker
    {
        private ThreatLevel threatLevel;

        public ThreatLevelType ThreatLevel => threatLevel.Category;

        public float NumericalThreatLevel => threatLevel.Numeric;

        public int ActiveEnemies { get; private set; }

        public int DeadEnemies { get; private set; }

        public int SleepingEnemies { get; private set; }

        public int InactiveEnemies { get; private set; }

        public override string ToString()
        {
            return string.Format("ThreatLevelTracker: {0} ({1:0.##}), enemies (P, D, S, I): ({2}, {3}, {4}, {5})", ThreatLevel, NumericalThreatLevel, ActiveEnemies, DeadEnemies, SleepingEnemies, InactiveEnemies);
        }
    }
}
