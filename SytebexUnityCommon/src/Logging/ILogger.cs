/*
 * Declares the three-level logging contract and the settings that control disk logging and verbose
 * categories.
 */
namespace Sytebex.UnityCommon.Logging
{
    public interface ILogger
    {
        void LogDebug(string message);
        void LogError(string message);
        void LogWarning(string message);
    }

    public interface ILoggingSettings
    {
        bool SaveLogsToDiskEnabled();
        bool ShouldLogForCategory(VerboseLoggingFlags loggingCategory);
    }
}
