/*
 * Maps a 1-based retry number to a wait in seconds from a fixed ladder, holding at the last step
 * once retries run past it.
 */
using System;
namespace Sytebex.ClientSdk.Retries
{
    public class RetryTiming
    {
        private readonly int[] retryIntervalSeconds = { 3, 5, 15, 30, 60 };

        public int GetRetrySeconds(int retryNumber)
        {
            if (retryNumber < 1)
            {
                throw new ArgumentOutOfRangeException("retryNumber cannot be less than (1). retryNumber: " + retryNumber);
            }

            // Clamps to the last index: retry 1 gives 3 s, and retry 5 and retry 9 both give 60 s.
            var index = Math.Min(retryNumber - 1, retryIntervalSeconds.Length - 1);
            return retryIntervalSeconds[index];
        }

        public bool IsAtHighestInterval(int retryNumber)
        {
            if (retryNumber < 0)
            {
                throw new ArgumentOutOfRangeException("retryNumber cannot be less than (1). retryNumber: " + retryNumber);
            }
            return retryNumber >= retryIntervalSeconds.Length;
        }
    }
}
