/*
 * Holds the current session ID in one static, process-wide writable field.
 */
using Sytebex.Core.Utils;

namespace Sytebex.ClientSdk.Session
{
    public class SessionHandler
    {
        public static string SessionId;
    }
}
