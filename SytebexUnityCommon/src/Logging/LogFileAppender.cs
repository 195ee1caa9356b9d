/*
 * Appends log lines to one file per day of TimeManager's client UTC time, named thorlog plus
 * yyyyMMdd, in the logs folder from FilePaths. Each write first deletes every file in that folder
 * not named for today or yesterday. It then appends, unless today's file is already over 5 MB.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sytebex.Core.Utils;
using Sytebex.UnityCommon.File;

namespace Sytebex.UnityCommon.Logging
{
    public class LogFileAppender
    {
        /// <summary>
        /// The loop runs from 0 up to and including this value, so 1 keeps two days: today and
        /// yesterday.
        /// </summary>
        private readonly int daysPlusTodayToSaveLogs = 1;
        private readonly string logFilePath = FilePaths.LogsPath();

        public LogFileAppender()
        {
            Directory.CreateDirectory(logFilePath);
        }

        public void WriteToLogFile(string message)
        {
            if (Directory.Exists(logFilePath))
            {
                PurgeOldLogs();
                
                string fullFilename = GetFullFilename();
                
                if (System.IO.File.Exists(fullFilename))
                {
                    var fileInfo = new FileInfo(fullFilename);
                    double fileSizeInBytes = fileInfo.Length;
                    double fileSizeInMegaBytes = fileSizeInBytes / 1024.0 / 1024.0;

                    // The size is divided by 1024 twice, so the cap is 5 MiB; once it is reached,
                    // messages are dropped without notice for the rest of that day.
                    if (fileSizeInMegaBytes > 5)
                    {
                        return;
                    }
                }
                
                System.IO.File.AppendAllText(fullFilename, message + Environment.NewLine);
            }
        }

        private string GetFullFilename()
        {
            return GetFullFilename(logFilePath);
        }

        public static string GetFullFilename(string logFilePath)
        {
            string filename = GetFilenameForDate(TimeManager.CurrentClientTimeUtc());

            return Path.Combine(logFilePath, filename);
        }

        private static string GetFilenameForDate(DateTime utcNow)
        {
            return $"thorlog{utcNow.ToString("yyyyMMdd")}.log";
        }

        private void PurgeOldLogs()
        {
            List<string> oldLogfilepaths = GetOldLogFilepaths();
            foreach (var oldLogfilepath in oldLogfilepaths)
            {
                System.IO.File.Delete(oldLogfilepath);
            }
        }

        private List<string> GetOldLogFilepaths()
        {
            List<string> oldFilepaths = new List<string>();
            List<string> okFileLogs = new List<string>();
            for (int i = 0; i <= daysPlusTodayToSaveLogs; i++)
            {
                // Each name uses the same format that GetFullFilename uses, so today's active file
                // is always in the kept list.
                okFileLogs.Add(GetFilenameForDate(TimeManager.CurrentClientTimeUtc().AddDays(-i)));
            }

            if (Directory.Exists(logFilePath))
            {
                string[] files = Directory.GetFiles(logFilePath);
                foreach (var file in files)
                {
                    string filename = Path.GetFileName(file);

                    // Names are compared exactly, so any file in the folder that is not in the
                    // list is deleted, including files with other naming schemes.
                    if (!okFileLogs.Contains(filename))
                    {
                        oldFilepaths.Add(file);
                    }
                }
            }

            return oldFilepaths;
        }
    }
}
