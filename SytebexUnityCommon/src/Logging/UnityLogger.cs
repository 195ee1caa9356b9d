/*
 * An ILogger that forwards each level to SPLogger, so debug messages go through SPLogger's
 * play-mode and category checks.
 */
using Sytebex.Core;
using UnityEngine;

namespace Sytebex.UnityCommon.Logging
{
    public class UnityLogger : ILogger
    {
        public void LogDebug(string message)
        {
            SPLogger.LogDebug(message);
        }

        public void LogError(string message)
        {
            SPLogger.LogError(message);
        }

        public void LogWarning(string message)
        {
            SPLogger.LogWarning(message);
        }
    }
}
