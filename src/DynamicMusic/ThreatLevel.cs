/*
 * Threat value that stores a numeric intensity and recomputes its category whenever that number is
 * set.
 */
using DynamicMusic.Jobs;
using LogLibrary;
using MusicUtils.Enums;


namespace DynamicMusic
{
    public struct ThreatLevel : IThreatLevel
    {
        /// <summary>
        /// Lower bounds of the upper three categories; anything below 0.25 is Exploration.
        /// </summary>
        const float cSuspenseStart = 0.25f;
        const float cCombatReadyStart = 0.50f;
        const float cCombatStart = 0.75f;

        ThreatLevelType category;
        private float numeric;

        public ThreatLevelType Category
        {
            get { return category; }
            private set { category = value; }
        }

        public float Numeric
        {
            get { return numeric; }
            set
            {
                // The value is stored first and then checked against ascending thresholds. For
                // example, 0.6 is not below 0.25 or 0.5 but is below 0.75, so it becomes
                // CombatReady. Anything at or above 0.75 is Combat.
                Category =  (numeric = value) < cSuspenseStart ? ThreatLevelType.Exploration :
                            value < cCombatReadyStart ? ThreatLevelType.Suspense :
                            value < cCombatStart ? ThreatLevelType.CombatReady : ThreatLevelType.Combat;
            }
        }
        

    }
}
