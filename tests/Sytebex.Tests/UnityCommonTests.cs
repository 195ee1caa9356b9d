/*
 * Exercises the shared Unity helpers against the test device. It covers JSON and string
 * persistence in the files folder, how debug logging is split between the console and the log
 * file, how the size-based and daily log appenders prune old files, which platforms read the
 * keyboard, and how locale and device data come from the current culture and device. Each test
 * starts from a reset device. Tests that change global state, such as log hooks, console output,
 * pressed keys or culture, restore it in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Sytebex.ClientSdk.Config;
using Sytebex.UnityCommon;
using Sytebex.UnityCommon.File;
using Sytebex.UnityCommon.Logging;
using UnityEngine;
using Xunit;

namespace Sytebex.Tests
{
    public class UnityCommonTests
    {
        public class Settings
        {
            public string name;
            public int level = 1;
        }

        /// <summary>
        /// Turns on saving to disk and allows every category except Network, so the logging test
        /// can compare a filtered category with an allowed one.
        /// </summary>
        class LoggingSettings : ILoggingSettings
        {
            public bool SaveLogsToDiskEnabled() { return true; }
            public bool ShouldLogForCategory(VerboseLoggingFlags loggingCategory) { return loggingCategory != VerboseLoggingFlags.Network; }
        }

        public UnityCommonTests()
        {
            TestDevice.Reset();
        }

        [Fact]
        public void SaveLoadKeepsJsonAndStringsInTheFilesFolder()
        {
            SaveLoad.SaveJson("settings.json", new Settings { name = "a", level = 3 });
            Assert.True(File.Exists(Path.Combine(TestDevice.FilesPath, "settings.json")));
            Assert.Equal(3, SaveLoad.LoadOrCreateJson<Settings>("settings.json").level);

            bool created;
            Assert.Equal(1, SaveLoad.LoadOrCreateJson<Settings>("missing.json", out created).level);
            Assert.True(created);

            // LoadJson with ref overlays the saved JSON onto an existing object: name, absent from
            // the file, stays "kept", while level is overwritten from 9 to 5.
            var filled = new Settings { name = "kept", level = 9 };
            SaveLoad.SaveString("partial.json", "{\"level\":5}");
            SaveLoad.LoadJson("partial.json", ref filled);
            Assert.Equal("kept", filled.name);
            Assert.Equal(5, filled.level);

            Assert.Equal("fallback", SaveLoad.LoadOrGetDefaultString("none.txt", "fallback"));
            // Delete returns true only when a file was actually removed, so the second call on the
            // same name gives false, and Load of the deleted file gives null.
            Assert.True(SaveLoad.Delete("partial.json"));
            Assert.Null(SaveLoad.Load("partial.json"));
            Assert.False(SaveLoad.Delete("partial.json"));

            // The capture starts before the malformed write, so the error logged when
            // deserialization fails, which names the file, is recorded even though the load itself
            // throws.
            var errors = TestDevice.CaptureLog(LogType.Error);
            SaveLoad.SaveString("broken.json", "{not json");
            Assert.ThrowsAny<Exception>(() => SaveLoad.LoadOrCreateJson<Settings>("broken.json"));
            Assert.Contains("Failed to deserialize object broken.json", errors);
        }

        [Fact]
        public void DebugOfADisabledCategoryGoesToTheLogFileOnly()
        {
            var logManager = new LogManager();
            logManager.InitSettings(new LoggingSettings());
            SPLogger.Init(new LoggingSettings(), logManager);
            // Feeding Unity log messages to the manager's handler is what writes the file. The
            // finally block unhooks it, restores stdout and clears SPLogger so later tests see
            // none of this setup.
            Application.LogCallback toFile = logManager.Application_logMessageReceived;
            Application.logMessageReceived += toFile;
            var console = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(console);
            try
            {
                SPLogger.LogDebug("network detail", VerboseLoggingFlags.Network);
                SPLogger.LogDebug("tracking detail", VerboseLoggingFlags.Tracking);
            }
            finally
            {
                Console.SetOut(stdout);
                Application.logMessageReceived -= toFile;
                SPLogger.Init(null, null);
            }
            // Both debug lines reach the file with the [LOG] prefix, but only the Tracking one
            // reaches the console, because the settings reject Network.
            var logText = File.ReadAllText(FileSizeLogFileAppender.GetFullFilename(FilePaths.LogsPath()));
            Assert.Contains("[LOG]: network detail", logText);
            Assert.Contains("[LOG]: tracking detail", logText);
            Assert.DoesNotContain("network detail", console.ToString());
            Assert.Contains("tracking detail", console.ToString());
        }

        [Fact]
        public void FileSizeAppenderRollsPastTheLimitAndKeepsTheNewestThree()
        {
            var logs = FilePaths.LogsPath();
            Directory.CreateDirectory(logs);
            // Setup: numbered logs 0 to 2, a file that does not follow the naming pattern, and
            // index 3 at 2049 KiB. Constructing the appender removes the foreign file and the
            // oldest numbered one.
            for (int i = 0; i < 3; i++)
            {
                File.WriteAllText(Path.Combine(logs, "thorlog00000000000" + i + ".log"), "old");
            }
            File.WriteAllText(Path.Combine(logs, "other.log"), "foreign");
            File.WriteAllBytes(Path.Combine(logs, "thorlog000000000003.log"), new byte[2049 * 1024]);

            var appender = new FileSizeLogFileAppender();
            Assert.False(File.Exists(Path.Combine(logs, "other.log")));
            Assert.False(File.Exists(Path.Combine(logs, "thorlog000000000000.log")));

            // Because index 3 is oversized, the write opens index 4. Index 1 is then pruned,
            // leaving 2, 3 and a new 4 that holds only the written line.
            appender.WriteToLogFile("after roll");
            var names = Directory.GetFiles(logs).Select(Path.GetFileName).OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "thorlog000000000002.log", "thorlog000000000003.log", "thorlog000000000004.log" }, names);
            Assert.Equal("after roll" + Environment.NewLine, File.ReadAllText(Path.Combine(logs, "thorlog000000000004.log")));
        }

        [Fact]
        public void DailyAppenderKeepsTodayAndYesterday()
        {
            var logs = FilePaths.LogsPath();
            var appender = new LogFileAppender();
            var today = DateTime.UtcNow;
            // Files are dated 1, 2 and 10 days before today in UTC. After today's write, only
            // yesterday's and today's remain.
            foreach (var day in new[] { 1, 2, 10 })
            {
                File.WriteAllText(Path.Combine(logs, "thorlog" + today.AddDays(-day).ToString("yyyyMMdd") + ".log"), "old");
            }
            appender.WriteToLogFile("today");
            var names = Directory.GetFiles(logs).Select(Path.GetFileName).OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "thorlog" + today.AddDays(-1).ToString("yyyyMMdd") + ".log", "thorlog" + today.ToString("yyyyMMdd") + ".log" }, names);
            // Names sort ascending, so names[1] is today's file, which GetFullFilename must point
            // at.
            Assert.Equal(LogFileAppender.GetFullFilename(logs), Path.Combine(logs, names[1]));
        }

        [Fact]
        public void KeyboardIsReadInTheEditorAndWindowsAndMacPlayersOnly()
        {
            // With the starting platform, held keys are not read: Shift and GetKeyDown report
            // false, while BackButtonDown still reports Escape.
            Input.Press(KeyCode.LeftShift);
            Input.Press(KeyCode.Escape);
            try
            {
                Assert.False(KeyboardInputUtil.ShiftActive());
                Assert.False(KeyboardInputUtil.GetKeyDown(KeyCode.LeftShift));
                Assert.True(KeyboardInputUtil.BackButtonDown());

                Application.platform = RuntimePlatform.WindowsPlayer;
                Assert.True(KeyboardInputUtil.ShiftActive());
                Assert.True(KeyboardInputUtil.GetKeyDown(KeyCode.LeftShift));
                Assert.False(KeyboardInputUtil.ControlActive());

                // On the Mac player, LeftCommand counts as control.
                Application.platform = RuntimePlatform.OSXPlayer;
                Input.Press(KeyCode.LeftCommand);
                Assert.True(KeyboardInputUtil.ControlActive());

                Application.platform = RuntimePlatform.WindowsEditor;
                Application.isEditor = true;
                // After a frame runs, a key held since before no longer counts as pressed this
                // frame. Releasing it then registers as key up and ends Shift.
                Engine.RunFrame();
                Assert.False(KeyboardInputUtil.GetKeyDown(KeyCode.LeftShift));
                Input.Release(KeyCode.LeftShift);
                Assert.True(KeyboardInputUtil.GetKeyUp(KeyCode.LeftShift));
                Assert.False(KeyboardInputUtil.ShiftActive());
            }
            finally
            {
                // Releasing every key and running a frame stops pressed state from reaching other
                // tests.
                Input.Release(KeyCode.LeftShift);
                Input.Release(KeyCode.Escape);
                Input.Release(KeyCode.LeftCommand);
                Engine.RunFrame();
            }
        }

        [Fact]
        public void LanguageAndDeviceDataComeFromTheDevice()
        {
            var culture = CultureInfo.CurrentCulture;
            // The sv-SE culture gives country code SE and locale sv_SE, joined with an underscore.
            CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
            try
            {
                Assert.Equal("SE", LanguageHelper.Get2LetterCountryCode());
                Assert.Equal("sv_SE", DeviceData.GetLocale());

                var info = DeviceData.GetDeviceDataInfoForTracking("1.2.3");
                // The device id is 16 lowercase hex characters and matches GetDeviceId, so the
                // tracking info and direct reads agree.
                Assert.Matches("^[0-9a-f]{16}$", info.deviceId);
                Assert.Equal(DeviceData.GetDeviceId(), info.deviceId);
                Assert.Equal("SE", info.countryCode);
                Assert.Equal("Stand-in", info.manufacturer);
                Assert.Equal(SystemInfo.deviceModel, info.model);
                Assert.Equal("Android", info.unityPlatform);
                Assert.Equal("1.2.3", info.buildString);
                Assert.Equal(10, info.signInSourceId);
                Assert.False(string.IsNullOrEmpty(DeviceData.GetAndroidCpuArchitecture()));
                Assert.Equal(DeviceData.Platform.Android, DeviceData.GetPlatform());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
