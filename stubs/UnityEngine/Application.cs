// Stand-in for the Unity engine: Application, Screen and SystemInfo of a running Android player.
// The host may change every value.
namespace UnityEngine
{
    /// <summary>
    /// platform is a settable field fixed to Android in this stub, whereas Unity reports the real
    /// platform through a read-only property.
    /// </summary>
    public enum RuntimePlatform
    {
        WindowsEditor,
        WindowsPlayer,
        OSXPlayer,
        Android
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static bool isPlaying = true;
        public static bool isEditor = false;
        public static RuntimePlatform platform = RuntimePlatform.Android;

        internal static void RaiseLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            var handlers = logMessageReceived;
            if (handlers != null)
            {
                handlers(condition, stackTrace, type);
            }
        }
    }

    public static class Screen
    {
        public static int width = 1080;
        public static int height = 1920;
    }

    public static class SystemInfo
    {
        public static string deviceModel = "Stand-in Android phone";
        public static string operatingSystem = "Android OS 13 / API-33";
    }
}
