// A wait for the Util coroutines: done once the seconds have passed on the chosen clock.
using UnityEngine;
using Util;

namespace garderel
{
    public enum TimeType
    {
        // Real time.
        FixTime,
        // Game time (Time.time, which the frame loop moves).
        FightAnimTime,
    }

    public class WaitSeconds : IYieldInstruction
    {
        readonly TimeType m_type;
        readonly float m_until;

        WaitSeconds(float seconds, TimeType type)
        {
            m_type = type;
            m_until = Now(type) + seconds;
        }

        public static WaitSeconds Delay(float seconds, TimeType type = TimeType.FixTime)
        {
            return new WaitSeconds(seconds, type);
        }

        public bool done { get { return Now(m_type) >= m_until; } }

        static float Now(TimeType type)
        {
            return type == TimeType.FixTime ? Time.realtimeSinceStartup : Time.time;
        }
    }
}
