// Stand-in for the Unity engine: the Debug log calls and the log message event of Application.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    /// <summary>
    /// Prints to the console and raises Application.logMessageReceived, as the engine does.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Write(message, LogType.Log, string.Empty);
        }

        /// <summary>
        /// The context argument is dropped in this stub; Unity uses it to link the message to that
        /// object in the editor.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Log(message);
        }

        public static void LogWarning(object message)
        {
            Write(message, LogType.Warning, string.Empty);
        }

        public static void LogError(object message)
        {
            Write(message, LogType.Error, string.Empty);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        public static void LogException(Exception exception)
        {
            Write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace ?? string.Empty);
        }

        private static void Write(object message, LogType type, string stackTrace)
        {
            var condition = message == null ? "Null" : message.ToString();
            if (type == LogType.Log)
            {
                Console.WriteLine(condition);
            }
            else
            {
                Console.Error.WriteLine(type + ": " + condition);
            }
            Application.RaiseLogMessageReceived(condition, stackTrace, type);
        }
    }
}
