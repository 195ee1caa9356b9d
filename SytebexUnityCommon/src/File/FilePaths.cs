/*
 * Builds the log and crash-log folder paths as subfolders of the cache directory that PathHelper
 * resolves and caches.
 */
using System.IO;

namespace Sytebex.UnityCommon.File
{
  public static class FilePaths
  {
    public static string LogsPath()
    {
      return Path.Combine(PathHelper.GetCacheDataPath(), "logs");
    }

    public static string CrashLogsPath()
    {
      return Path.Combine(PathHelper.GetCacheDataPath(), "crashlogs");
    }
  }
}
