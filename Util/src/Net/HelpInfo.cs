/*
 * Ping statistics: an internal interval, analyze flag and ping time, plus public totals for pings,
 * receipts, delay and losses.
 */
namespace Net
{
    public struct HelpInfo
    {
        internal int PING_INTERVAL;
        internal bool analyze;
        internal uint pingTime;
        public uint pings;
        public uint recv;
        public uint delayTotal;
        public uint delayMax;
        public uint lost;
    }
}
