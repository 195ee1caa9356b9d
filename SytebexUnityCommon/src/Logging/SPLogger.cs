using System;
using Sytebex.Core;
using UnityEngine;

namespace Sytebex.UnityCommon.Logging
{
  /// <summary>
  /// A flags enum, so several categories can be combined with bitwise OR.
  /// </summary>
  [Flags]
  public enum VerboseLoggingFlags
  {
    None = 0, //Combine Flags to decide what to see

    Network = 1 << 0,
    Tracking = 1 << 1,
  }

  /// <summary>
  /// Init may be skipped; debug messages then always go to the console.
  /// </summary>
  public static class SPLogger
  {
    private static ILoggingSettings loggingSettings;
    private static LogManager logManager;
    
    public static void Init(ILoggingSettings loggingSettings, LogManager logManager)
    {
      SPLogger.loggingSettings = loggingSettings;
      SPLogger.logManager = logManager;
    }
    
    /// <summary>
    /// Logs to Console, you can add additional categories if you need custom debug flags.
    /// This is regardless of loggingSetting and logManager, because we do not having to have settings initiated for console logging is possible.
    /// As Example you have logging statements on playerprefs when there are no logging setting object or manager availables.
    /// </summary>
    public static void LogDebug(string message, VerboseLoggingFlags loggingCategory = VerboseLoggingFlags.None)
    {
      if (!Application.isPlaying)
      {
        Debug.Log(message);
      }
      else if (logManager == null || loggingSettings == null || loggingSettings.ShouldLogForCategory(loggingCategory))
      {
        Debug.Log(message);
      }
      else
      {
        //Avoid a double debug message, but lets it get saved inside a log file
        logManager.Application_logMessageReceived(message, string.Empty, LogType.Log);
      }
    }
    
    /// <summary>
    /// Logs to Console
    /// This is regardless of loggingSetting and logManager, because it is possible to have logging statements on scriptable objects. Or editorscript and it only show logs inside the editor.
    /// </summary>
    public static void LogDebug(string message, UnityEngine.Object context)
    {
      // Both branches log the same way; logging settings are never consulted.
      if (!Application.isPlaying)
      {
        Debug.Log(message, context);
      }
      else
      {
        Debug.Log(message, context);
      }
    }
    
    /// <summary>
    /// Logs to Console
    /// This is regardless of loggingSetting and logManager, because it is possible to have logging errors on scriptable objects. Or editorscript and it only show logs inside the editor.
    /// </summary>
    public static void LogError(string message)
    {
      if (!Application.isPlaying)
      {
        Debug.LogError(message);
      }
      else
      {
        Debug.LogError(message);
      }
    }
    
    /// <summary>
    /// Logs to Console
    /// NOTE: Can only call with game object, since gameobjects are selectable. regular object is not, so it does not work.
    /// This is regardless of loggingSetting and logManager, because it is possible to have logging statements on scriptable objects. Or editorscript and it only show logs inside the editor.
    /// </summary>
    public static void LogError(string message, UnityEngine.Object context)
    {
      if (!Application.isPlaying)
      {
        Debug.LogError(message, context);
      }
      else
      {
        Debug.LogError(message, context);
      }
    }
    
    public static void LogWarning(string message)
    {
      Debug.LogWarning(message);
    }
  }
}
