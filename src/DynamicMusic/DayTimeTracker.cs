/*
 * Copies the world's time on each Update and derives the day, counted from 1, and the hour from
 * it. With no GameManager or world, Update leaves the last value read in place.
 */
namespace DynamicMusic
{
    /// <summary>
    /// Reads the world's time on Update: a day has 24000 ticks, an hour 1000.
    /// </summary>
    public class DayTimeTracker
    {
        public ulong WorldTime { get; private set; }

        public int Day => (int)(WorldTime / 24000UL) + 1;

        /// <summary>
        /// For example, WorldTime 50500 gives day 50500 / 24000 + 1 = 3 and hour 50500 / 1000 = 50,
        /// 50 % 24 = 2.
        /// </summary>
        public int Hour => (int)(WorldTime / 1000UL % 24UL);

        public void Update()
        {
            World world = GameManager.Instance != null ? GameManager.Instance.World : null;
            if (world != null)
            {
                WorldTime = world.worldTime;
            }
        }

        public override string ToString()
        {
            return string.Format("DayTimeTracker: day {0}, hour {1} (world time {2})", Day, Hour, WorldTime);
        }
    }
}
