/*
 * Limits work to once per interval: HasTimePassed returns true and restarts the interval on the
 * very first call or once the interval has passed.
 */
using System;
using Sytebex.UnityCommon.Logging;
using Sytebex.Core.Utils;

namespace Sytebex.ClientSdk.Timing
{
    public class TimeTracker
    {
        private DateTime? lastTimeTimingReset;

        private readonly int timingIntervalSeconds;

        public TimeTracker(int timingIntervalSeconds)
        {
            this.timingIntervalSeconds = timingIntervalSeconds;
        }
        
        public bool HasTimePassed(DateTime now)
        {
            if (!lastTimeTimingReset.HasValue)
            {
                lastTimeTimingReset = now;
                return true;
            }

            // With 60 s and a reset at t, a check at t+60 is false and one at t+61 is true.
            if (lastTimeTimingReset.Value.AddSeconds(timingIntervalSeconds) < now)
            {
                lastTimeTimingReset = now;
                return true;
            }
    
            return false;
        }
    }
}
