using System.Collections;
using System.Collections.Generic;
using System.IO;
using Sytebex.UnityCommon;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sytebex.Tests
{
    /// <summary>
    /// Points the stand-in device at one fresh temporary folder for the test run (the SDK caches
    /// its paths) and empties it for each test; resets the player settings a test may change.
    /// </summary>
    public static class TestDevice
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "sytebex-tests-" + Path.GetRandomFileName());

        public static string FilesPath { get { return Path.Combine(Folder, "files"); } }
        public static string CachePath { get { return Path.Combine(Folder, "cache"); } }

        public static void Reset()
        {
            AndroidDevice.folder = Folder;
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
            Directory.CreateDirectory(FilesPath);
            Directory.CreateDirectory(CachePath);
            Application.isEditor = false;
            Application.platform = RuntimePlatform.Android;
        }

        /// <summary>
        /// Collects what reaches Application.logMessageReceived while it is subscribed.
        /// </summary>
        public static List<string> CaptureLog(LogType type)
        {
            var lines = new List<string>();
            Application.logMessageReceived += (condition, stackTrace, logType) =>
            {
                if (logType == type)
                {
                    lines.Add(condition);
                }
            };
            return lines;
        }

        /// <summary>
        /// Runs engine frames until the condition holds or the seconds are up.
        /// </summary>
        public static bool RunFramesUntil(System.Func<bool> condition, double seconds = 10, System.Action eachFrame = null)
        {
            var until = System.DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (System.DateTime.UtcNow > until)
                {
                    return false;
                }
                Engine.RunFrame();
                if (eachFrame != null)
                {
                    eachFrame();
                }
                System.Threading.Thread.Sleep(5);
            }
            return true;
        }
    }

    /// <summary>
    /// The game's coroutine owner, as a game hands it to the SDK.
    /// </summary>
    public class TestGame : MonoBehaviour, ICoroutineStarter
    {
        public Coroutine StartChildCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine);
        }
    }
}
