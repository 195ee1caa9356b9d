using System;

namespace Sytebex.Core.Utils
{
    /// <summary>
    /// The device's UTC clock, and the offset of the server's clock from it as last reported.
    /// </summary>
    public static class TimeManager
    {
        private static TimeSpan serverTimeOffset = TimeSpan.Zero;

        public static DateTime CurrentClientTimeUtc()
        {
            return DateTime.UtcNow;
        }

        /// <summary>
        /// Records how far the server's clock is ahead of the client's (negative when behind).
        /// </summary>
        public static void SetServerTime(DateTime serverTimeUtc, DateTime clientTimeUtc)
        {
            serverTimeOffset = serverTimeUtc - clientTimeUtc;
        }
    }
}
