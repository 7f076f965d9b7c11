using UnityEngine;

namespace DynamicMusic
{
    /// <summary>
    /// Measures the game time between two updates and the time since the first one.
    /// </summary>
    public class TimeTracker
    {
        private float lastTime = -1f;

        public float DeltaTime { get; private set; }

        public float TotalTime { get; private set; }

        public virtual void Update()
        {
            DeltaTime = lastTime < 0f ? 0f : Time.time - lastTime;
            TotalTime += DeltaTime;
            lastTime = Time.time;
        }

        public override string ToString()
        {
            return string.Format("{0}: delta {1:0.###} s, total {2:0.###} s", GetType().Name, DeltaTime, TotalTime);
        }
    }
}
