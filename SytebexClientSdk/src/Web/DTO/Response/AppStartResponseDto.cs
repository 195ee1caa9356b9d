/*
 * Reply to app start: status, custom message, server time as text, the latest universe and game
 * config versions, and an uploadLogs flag.
 */
using Sytebex.Core.Utils;

namespace Sytebex.ClientSdk.Web.DTO.Response
{
    public class AppStartResponseDto
    {
        public string status;
        public string customMessage;
        public string serverTime;
        public string latestUniverseVersion;
        public string latestClientGameConfigVersion;
        public bool uploadLogs;

        [Preserve]
        public AppStartResponseDto()
        {
        }
    }
}
