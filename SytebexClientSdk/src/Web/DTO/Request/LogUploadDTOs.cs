/*
 * Log upload enums: where the log came from, how the upload started, and its category.
 */
namespace Sytebex.ClientSdk.Web.DTO.Request
{
    public enum InputSource
    {
        Editor,
        Device
    }

    public enum UploadType
    {
        Automatic,
        Manual
    }

    public enum LogCategory
    {
        ClientLog,
        CrashLog,
        UserReport
    }
}
