/*
 * Maps a retry number to a shrinking batch size: attempt 0 gets 20, then 10, 5 and 2, and every
 * retry from 4 on is clamped to 1.
 */
using System;

namespace Sytebex.source.ClientSdk.Retries {
    public class BatchSizeAtRetry {
        private readonly int[] batchSize = {20, 10, 5, 2, 1};

        public int GetBatchSize(int retryNumber) {
            if(retryNumber < 0) {
                throw new ArgumentOutOfRangeException("retryNumber cannot be less than (0). retryNumber: " + retryNumber);
            }

            int batchSizeIndex = Math.Min(retryNumber, batchSize.Length - 1);
            return batchSize[batchSizeIndex];
        }
    }
}
