/*
 * An ILogger that writes to the process console; errors go to standard error, while debug and
 * warning messages share standard output.
 */
using System;

namespace Sytebex.UnityCommon.Logging
{
    public class ConsoleLogger : ILogger
    {
        public void LogDebug(string message)
        {
            Console.WriteLine(message);
        }

        public void LogError(string message)
        {
            Console.Error.WriteLine(message);
        }

        public void LogWarning(string message)
        {
            Console.WriteLine(message);
        }
    }
}
