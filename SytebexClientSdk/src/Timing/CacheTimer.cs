/*
 * Records when a cache expires: TimeManager's current UTC client time at construction plus the
 * given timeout.
 */
using System;
using Sytebex.Core.Utils;

namespace Sytebex.ClientSdk.Timing
{
    public class CacheTimer
    {
        public DateTime cacheTimeoutAt;

        public CacheTimer(TimeSpan cacheTimeout)
        {
            cacheTimeoutAt = TimeManager.CurrentClientTimeUtc().Add(cacheTimeout);
        }
    }
}
