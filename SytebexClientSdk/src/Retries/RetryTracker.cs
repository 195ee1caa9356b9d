/*
 * Counts consecutive retries and gates the next one. Each trigger bumps the count and starts a
 * coroutine that holds WaitForRetry true for the ladder's wait. Timeout and batch size are looked
 * up by the same count. ResetRetryCount returns the count and the flag to their zero state.
 */
using System.Collections;
using Sytebex.UnityCommon.Logging;
using UnityEngine;
using Sytebex.UnityCommon;
using Sytebex.source.ClientSdk.Retries;

namespace Sytebex.ClientSdk.Retries
{
    public class RetryTracker
    {
        private readonly ICoroutineStarter coroutineStarter;

        private int retryCount;
        private bool waitForRetry;

        private readonly RetryTiming timing;
        private readonly TimeoutAtRetry timeoutAtRetry;
        private readonly BatchSizeAtRetry batchSizeAtRetry;

        public RetryTracker(ICoroutineStarter coroutineStarter)
        {
            this.coroutineStarter = coroutineStarter;

            timing = new RetryTiming();
            timeoutAtRetry = new TimeoutAtRetry();
            batchSizeAtRetry = new BatchSizeAtRetry();
        }

        public bool WaitForRetry
        {
            get
            {
                return waitForRetry;
            }
        }

        /// <summary>
        /// The count is incremented first, so the first trigger waits for retry 1 (3 s), and the
        /// new count feeds the timeout and batch-size lookups until reset.
        /// </summary>
        public void TriggerWaitForRetry()
        {
            retryCount++;
            coroutineStarter.StartChildCoroutine(SetRetryAvailableAfterSeconds(timing.GetRetrySeconds(retryCount)));
        }

        public int GetTimeoutAtCurrentRetryCount()
        {
            return timeoutAtRetry.GetTimeoutMillis(retryCount);
        }

        public int GetBatchSizeAtCurrentRetryCount()
        {
            return batchSizeAtRetry.GetBatchSize(retryCount);
        }

        public void ResetRetryCount()
        {
            retryCount = 0;
            waitForRetry = false;
        }

        /// <summary>
        /// True once retryCount reaches five, the number of steps in RetryTiming's ladder.
        /// </summary>
        public bool IsAtHighestRetryLength()
        {
            return timing.IsAtHighestInterval(retryCount);
        }

        /// <summary>
        /// The flag is cleared only when the wait ends; WaitForSeconds counts scaled game time.
        /// </summary>
        private IEnumerator SetRetryAvailableAfterSeconds(int seconds)
        {
            waitForRetry = true;
            SPLogger.LogDebug("RetryCount: " + retryCount + ". Waiting " + seconds + " seconds before next retry.");
            yield return new WaitForSeconds(seconds);
            waitForRetry = false;
        }
    }
}
