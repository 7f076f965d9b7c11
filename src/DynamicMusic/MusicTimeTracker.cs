namespace DynamicMusic
{
    /// <summary>
    /// Tracks how long the current music has been playing.
    /// </summary>
    public class MusicTimeTracker : TimeTracker
    {
    }
}
