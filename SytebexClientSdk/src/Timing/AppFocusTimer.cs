/*
 * Decides whether returning to the app starts a new gaming session by comparing now with the last
 * recorded focus loss, which starts out as the construction time.
 */
using System;
using Sytebex.Core.Utils;

namespace Sytebex.ClientSdk.Timing
{
    public class AppFocusTimer
    {
        private const long newGamingSessionThresholdMs = 5 * 60 * 1000;
        
        private DateTime timeOfAppFocusLost;

        public AppFocusTimer(DateTime utcNow)
        {
            timeOfAppFocusLost = utcNow;
        }

        public bool IsNewGamingSession(DateTime utcNow)
        {
            // Strictly greater: exactly 300000 ms away is the same session, and 300001 ms is new.
            if ((utcNow - timeOfAppFocusLost).TotalMilliseconds > newGamingSessionThresholdMs)
            {
                return true;
            }
            return false;
        }

        public void RegisterFocusLost(DateTime utcNow)
        {
            timeOfAppFocusLost = utcNow;
        }
    }
}
