using DynamicMusic.Factories;

namespace DynamicMusic
{
    /// <summary>
    /// Decides what plays from the time of day and the time the music has played; Update updates both.
    /// </summary>
    public class MusicPlayArbiter
    {
        private readonly DayTimeTracker dayTimeTracker = DynamicMusicComponentFactory.CreateDayTimeTracker();

        private readonly MusicTimeTracker musicTimeTracker = DynamicMusicComponentFactory.CreateMusicTimeTracker();

        public void Update()
        {
            dayTimeTracker.Update();
            musicTimeTracker.Update();
        }

        public override string ToString()
        {
            return "MusicPlayArbiter: " + dayTimeTracker + "; " + musicTimeTracker;
        }
    }
}
