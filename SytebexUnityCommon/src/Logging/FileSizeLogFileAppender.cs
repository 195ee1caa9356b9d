/*
 * Appends log lines to numbered files in the logs folder, moves on to a new file once the current
 * one passes a size limit, and deletes all but the newest few files. Names are thorlog plus a
 * twelve-digit zero-padded number, so sorting the names also sorts them by number. Any file in the
 * folder that does not fit this pattern is treated as old and deleted. The constructor purges
 * first and then takes the highest-numbered remaining file, and another purge follows each move to
 * a new file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sytebex.Core.Utils;
using Sytebex.UnityCommon.File;

namespace Sytebex.UnityCommon.Logging
{
    public class FileSizeLogFileAppender
    {
        /// <summary>
        /// This is not readonly because WriteToLogFile moves it to the next number when the file
        /// grows past the limit.
        /// </summary>
        private string currentLogFullFilename;

        private const int logFormatNumbers = 12;
        private readonly int maxAmountOfLogs = 3;
        /// <summary>
        /// This is compared with the file size in KB, so a new file is started once a file exceeds
        /// 2048 KB, which is 2,097,152 bytes.
        /// </summary>
        private readonly int logMaxSizeKb = 2048;
        private readonly string logFilePath = FilePaths.LogsPath();

        /// <summary>
        /// Gets file to log to at constructor.
        /// </summary>
        public FileSizeLogFileAppender()
        {
            Directory.CreateDirectory(logFilePath);
            // Purging before choosing the latest file removes names outside the pattern, so they
            // cannot be picked as the current file.
            PurgeOldLogs();
            currentLogFullFilename = GetLatestLogFilePath();
        }

        public void WriteToLogFile(string message)
        {
            if (Directory.Exists(logFilePath))
            {
                bool rolledLogNow = false;
                
                if (System.IO.File.Exists(currentLogFullFilename))
                {
                    var fileInfo = new FileInfo(currentLogFullFilename);
                    double fileSizeInBytes = fileInfo.Length;
                    double fileSizeInKb = fileSizeInBytes / 1024.0;
                    
                    // The check runs before the write, so the message that crosses the limit still
                    // goes into the old file. For example, thorlog000000000004.log over the limit
                    // leads to thorlog000000000005.log. A current name outside the pattern parses
                    // as -1 and becomes number 0.
                    if (fileSizeInKb > logMaxSizeKb)
                    {
                        currentLogFullFilename = Path.Combine(logFilePath, ToLogFileFormat(ToLogNumber(Path.GetFileName(currentLogFullFilename)) + 1));
                        rolledLogNow = true;
                    }
                }
                
                System.IO.File.AppendAllText(currentLogFullFilename, message + Environment.NewLine);
                
                if (rolledLogNow)
                {
                    // The purge runs after the append, so the new file already exists and counts
                    // among the kept logs.
                    PurgeOldLogs();
                }
            }
        }

        private string GetLatestLogFilePath()
        {
            return GetFullFilename(logFilePath);
        }

        public static string GetFullFilename(string logFilePath)
        {
            if (Directory.Exists(logFilePath))
            {
                string[] files = Directory.GetFiles(logFilePath);
                if (files.Length != 0)
                {
                    List<string> filenames = new List<string>();
                    foreach (string filepath in files)
                    {
                        filenames.Add(Path.GetFileName(filepath));
                    }
                    // Zero padding makes name order match number order when every name follows the
                    // pattern; an empty or missing folder gives the number 0 file.
                    filenames.Sort();
                    
                    return Path.Combine(logFilePath, filenames[filenames.Count - 1]);
                }
            }

            return Path.Combine(logFilePath, ToLogFileFormat(0));
        }

        private void PurgeOldLogs()
        {
            List<string> oldLogfilepaths = GetOldLogFilepaths();
            foreach (var oldLogfilepath in oldLogfilepaths)
            {
                System.IO.File.Delete(oldLogfilepath);
            }
        }

        private static string ToLogFileFormat(long logNumber)
        {
            string logNumberFormat = logNumber.ToString().PadLeft(logFormatNumbers, '0');
            return $"thorlog{logNumberFormat}.log";
        }

        private long ToLogNumber(string logFileName)
        {
            // For example, thorlog000000000012.log strips down to twelve digits and parses to 12;
            // a wrong length or a non-numeric part gives -1.
            string logNumberWithAdditionalCharaters = logFileName.Replace("thorlog", "").Replace(".log", "");
            long number = -1;

            //Did not match format
            if (logNumberWithAdditionalCharaters.Length != logFormatNumbers)
            {
                return -1;
            }
                
            if (long.TryParse(logNumberWithAdditionalCharaters, out number))
            {
                return number;
            }
            return number;
        }

        private List<string> GetOldLogFilepaths()
        {
            List<string> oldFileLogs = new List<string>();
            List<string> numberedLogs = new List<string>();
                
            if (Directory.Exists(logFilePath))
            {
                string[] files = Directory.GetFiles(logFilePath);
                foreach (var file in files)
                {
                    string filename = Path.GetFileName(file);

                    if (ToLogNumber(filename) == -1)
                    {
                        oldFileLogs.Add(file);
                    }
                    else
                    {
                        numberedLogs.Add(file);
                    }
                }
            }
                
            //Sort backwards, so we keep the last logs
            numberedLogs.Sort();
            // After the reverse, the highest numbers come first, and every index from
            // maxAmountOfLogs onward is marked for deletion. With files 0 to 4 and a limit of 3,
            // files 1 and 0 are removed.
            numberedLogs.Reverse();
            for (int i = 0; i < numberedLogs.Count; i++)
            {
                if (i > maxAmountOfLogs - 1)
                {
                    oldFileLogs.Add(numberedLogs[i]);
                }
            }

            return oldFileLogs;
        }
    }
}
