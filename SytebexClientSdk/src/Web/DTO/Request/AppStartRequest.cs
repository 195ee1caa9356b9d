/*
 * Body sent at app start describing the app, API version, device, locale, user and versions.
 */
namespace Sytebex.ClientSdk.Web.DTO.Request
{
    public class AppStartRequest
    {
        public string appId;
        public string apiVersion;
        public string os;
        public string deviceType;
        public string deviceName;
        public string deviceId;
        public string locale;
        public string userId;
        public string appVersion;
        public string universeVersion;

        /// <summary>
        /// Parameter order differs from field order: deviceName comes before deviceType and
        /// deviceId is last, and the universeHash argument is stored as universeVersion, so
        /// positional callers must match this signature.
        /// </summary>
        public AppStartRequest(string appId, string apiVersion, string os, string deviceName, string deviceType, string locale, string userId, string appVersion, string universeHash, string deviceId)
        {
            this.appId = appId;
            this.apiVersion = apiVersion;
            this.os = os;
            this.deviceType = deviceType;
            this.deviceName = deviceName;
            this.deviceId = deviceId;
            this.locale = locale;
            this.userId = userId;
            this.appVersion = appVersion;
            this.universeVersion = universeHash;
        }
    }
}
