/*
 * Static factory that creates each dynamic music component through its parameterless constructor.
 * Callers get the music system, play arbiter, threat level tracker and the three time trackers
 * from one place.
 */
using DynamicMusic.Factories;
using DynamicMusic.ObjectModel;
using DynamicMusic.Tests;
using DynamicMusic.Jobs;
using LogLibrary;

namespace DynamicMusic.Factories
{
    public static class DynamicMusicComponentFactory
    {
        public static DynamicMusicSystem CreateDynamicMusicSystem()
        {
            return new DynamicMusicSystem();
        }

        /// <summary>
        /// Each call returns a new instance; nothing is cached or shared between calls.
        /// </summary>
        public static MusicPlayArbiter CreatMusicPlayArbiter()
        {
            return new MusicPlayArbiter();
        }

        public static ThreatLevelTracker CreateThreatLevelTracker()
        {
            return new ThreatLevelTracker();
        }

        public static TimeTracker CreateTimeTracker()
        {
            return new TimeTracker();
        }

        public static DayTimeTracker CreateDayTimeTracker()
        {
            return new DayTimeTracker();
        }

        public static MusicTimeTracker CreateMusicTimeTracker()
        {
            return new MusicTimeTracker();
        }
    }
}
