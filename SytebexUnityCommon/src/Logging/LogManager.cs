/*
 * Formats Unity log messages with a UTC timestamp and a level tag, and passes them to a
 * size-rolling log file when disk logging is allowed.
 */
using System;
using Sytebex.Core.Utils;
using UnityEngine;

namespace Sytebex.UnityCommon.Logging
{
  public class LogManager
  {
    private ILoggingSettings loggingSettings;
    readonly private FileSizeLogFileAppender logFileAppender;

    public LogManager()
    {
        logFileAppender = new FileSizeLogFileAppender();
    }

    public void InitSettings(ILoggingSettings loggingSettings)
    {
      this.loggingSettings = loggingSettings;
    }

    public void Application_logMessageReceived(string logMessage, string stackTrace, LogType type)
    {
      // Until InitSettings is called, the settings are null and every message is written to disk.
      if(loggingSettings == null || loggingSettings.SaveLogsToDiskEnabled())
      {
        logFileAppender.WriteToLogFile(ToLogFormat(logMessage, stackTrace, type));
      }
    }

    string ToLogFormat(string logMessage, string stackTrace, LogType type)
    {
      if(type == LogType.Exception)
      {
        // Only exceptions include their stack trace, on the line after the message; a warning is
        // written as the timestamp, then [WARNING]:, then the message.
        return $"{FormatDateTime(TimeManager.CurrentClientTimeUtc())} [{type.ToString().ToUpper()}]: {logMessage}{Environment.NewLine}{stackTrace}";
      }
      else
      {
        return $"{FormatDateTime(TimeManager.CurrentClientTimeUtc())} [{type.ToString().ToUpper()}]: {logMessage}";
      }
    }

    string FormatDateTime(DateTime dateTime)
    {
      // A colon, not a dot, separates the milliseconds, as in 13:05:09:042.
      return dateTime.ToString("yyyy-MM-dd HH:mm:ss:fff");
    }
  }
}
