/*
 * Maps a retry number to a request timeout: attempts 0 and 1 get 8000 ms, attempt 2 gets 15000 ms,
 * and every retry from 3 on is clamped to 20000 ms.
 */
using System;

namespace Sytebex.source.ClientSdk.Retries {
    public class TimeoutAtRetry {
        private readonly int[] timeoutsInMs = {8000, 8000, 15000, 20000};

        public int GetTimeoutMillis(int retryNumber) {
            if(retryNumber < 0) {
                throw new ArgumentOutOfRangeException("retryNumber cannot be less than (0). retryNumber: " + retryNumber);
            }

            int timeoutIndex = Math.Min(retryNumber, timeoutsInMs.Length - 1);
            return timeoutsInMs[timeoutIndex];
        }
    }
}
