/*
 * How much of each web request and response gets logged.
 */
namespace Sytebex.ClientSdk.Web
{
    public enum RequestLogLevel
    {
        Full,
        Url,
        Skip
    }

    public enum ResponseLogLevel
    {
        Full,
        OnlyError,
        Skip
    }
}
