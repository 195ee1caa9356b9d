/*
 * Exposes the user-facing network calls of the client SDK: app start, the connect and register
 * flows, log upload and a timeout check. Most of these build a request DTO and send it as a named
 * player event through PlayerEventSender. They use the Open endpoint when no user id exists yet
 * and the User endpoint when one is required. Events that carry credentials log only the request
 * URL; after sending, their secret fields are blanked and the DTO is written to the debug log as
 * JSON. Log upload and the timeout check go straight through WebSender.
 */
using Newtonsoft.Json;
using Sytebex.Core.Extensions;
using Sytebex.Core.Utils;
using Sytebex.ClientSdk.Web.DTO;
using Sytebex.ClientSdk.Web.DTO.Response;
using Sytebex.ClientSdk.Web.DTO.Request;
using Sytebex.source.ClientSdk.Config;
using Sytebex.ClientSdk.Config;
using Sytebex.ClientSdk.API.DataTypes;
using Sytebex.ClientSdk.API;
using Sytebex.ClientSdk.Session;
using Sytebex.UnityCommon.Json;
using Sytebex.UnityCommon.Logging;

namespace Sytebex.ClientSdk.Web
{
    public class UserServiceClient
    {
        private readonly WebSender webSender;
        private readonly IServiceEndpointData serviceEndpointData;
        private readonly PlayerEventSender playerEventSender;

        public delegate void
            AppStartCompleted(AppStartResponseDto appStartResponseDto,
                Error error = null);

        public UserServiceClient(WebSender webSender, IServiceEndpointData serviceEndpointData,
            PlayerEventSender playerEventSender)
        {
            this.webSender = webSender;
            this.serviceEndpointData = serviceEndpointData;
            this.playerEventSender = playerEventSender;
        }

        /// <summary>
        /// Asks the debug service for a reply delayed by 5000 ms while allowing only 3000 ms, so
        /// the expected outcome is the timeout branch of OnTimeoutTest. No WwwRequest handle is
        /// created, and WebSender's own timeout warning is turned off.
        /// </summary>
        public void TestTimeout()
        {
            var delayInMs = 5000;
            var www =
                WwwWebHelper.Get(
                    serviceEndpointData.DebugService + "/artificialDelay/delayInMs/" + delayInMs, null,
                    RequestLogLevel.Full);
            webSender.CallWwwWithTimeout(www, OnTimeoutTest, 3000, true, false);
        }

        /// <summary>
        /// Separates the three outcomes of the test call: a reply arrived, WebSender flagged a
        /// timeout, or some other error occurred, which is logged with its message and body.
        /// </summary>
        private void OnTimeoutTest(WwwResponse wwwResponse)
        {
            WwwWebHelper.LogResponse(wwwResponse, ResponseLogLevel.Full, false);
            if (!wwwResponse.HasError())
            {
                SPLogger.LogDebug("LONG-CALL WAS RETURNED!!!");
            }
            else
            {
                if (wwwResponse.timeout)
                {
                    SPLogger.LogDebug("A TIMEOUT WAS HAD");
                }
                else
                {
                    SPLogger.LogWarning("ANOTHER ERROR WAS HAD: " + wwwResponse.error + ": " + wwwResponse.body);
                }
            }
        }

        /// <summary>
        /// Sends the log as plain text, gzip-compressed in both directions, with a 60000 ms
        /// timeout. Request logging is skipped so the uploaded log body isn't echoed into the log
        /// again.
        /// </summary>
        public void UploadLogToServer(string logText, string userId, WebCallback onLogUploadCompleted)
        {
            webSender.Post(serviceEndpointData.LogService + "/storeClientLog/userId/" + userId, logText,
                onLogUploadCompleted, 60000, null, "text/plain", false, RequestLogLevel.Skip, ResponseLogLevel.Full,
                WwwWebHelper.RequestCompressionMode.GzipSendAndReceive, true, false);
        }


        /// <summary>
        /// Reorders arguments onto PlayerEventSender's ResponseT overload. There, a missing user or
        /// session reaches the callback as an invalid_session error instead of a request.
        /// </summary>
        private void SendPlayerEvent<ResponseT, RequestT>(string playerEventType,
            RequestT requestDto, EventCallback<ResponseT> callback,
            string universeHash, string gameConfigHash, bool isTrackingEnabled,
            RequestLogLevel requestLogLevel,
            PlayerEventSender.PlayerEventEndpoint playerEventEndpoint,
            bool truncateVerboseLog = false, bool cheat = false)
            where ResponseT : class
            where RequestT : class
        {
            playerEventSender.SendPlayerEvent(playerEventType,
                requestDto, universeHash, gameConfigHash, callback, isTrackingEnabled,
                truncateVerboseLog, cheat, requestLogLevel, playerEventEndpoint);
        }

        public void AppStart(string appId, string apiVersion, string os, string deviceType,
            string deviceName,
            string locale, string userId, string gameVersion, string universeHash,
            string gameConfigHash, string deviceId,
            EventCallback<AppStartResponseDto> callback)
        {
            // APP_START goes to the Open endpoint so it can be sent before any user id exists.
            // Tracking is on and the full request is logged.
            SendPlayerEvent("APP_START",
                new AppStartRequest(appId, apiVersion, os, deviceName, deviceType, locale, userId,
                    gameVersion, universeHash, deviceId),
                callback, universeHash, gameConfigHash, true, RequestLogLevel.Full,
                PlayerEventSender.PlayerEventEndpoint.Open);
        }

        public void SpConnect(string userId, string clientSecret, string spUsername, string spPassword,
            DeviceDataInfoForTracking deviceDataInfo,
            string universeHash, string gameConfigHash, EventCallback<ConnectResponseDto> callback)
        {
            var connectRequestDto = new SpConnectRequestDto(userId, clientSecret, spUsername, spPassword,
                new DeviceDataDto(deviceDataInfo));
            // The request body is serialized during this call, so blanking the fields afterwards
            // changes only the debug log line below, not what was sent. The User endpoint means
            // the event is refused with an error when no user id is saved.
            SendPlayerEvent("SP_CONNECT",
                connectRequestDto, callback, universeHash, gameConfigHash, true,
                RequestLogLevel.Url, PlayerEventSender.PlayerEventEndpoint.User);

            // Don't write secrets to log.
            connectRequestDto.clientSecret = "";
            connectRequestDto.password = "";
            SPLogger.LogDebug(Json.SerializeObject(connectRequestDto));
        }

        public void SpRegisterUser(string userId, string spUsername, string clientSecret, string spPassword,
            DeviceDataInfoForTracking deviceDataInfo, string universeHash,
            string gameConfigHash, EventCallback<ConnectResponseDto> callback)
        {
            var spRegisterUserRequestDto = new SpRegisterUserRequestDto(userId, clientSecret, spUsername, spPassword,
                new DeviceDataDto(deviceDataInfo));
            // Uses the same pattern as SpConnect: the request goes out first, then only the logged
            // copy loses its client secret and password.
            SendPlayerEvent("SP_REGISTER_USER", spRegisterUserRequestDto,
                callback, universeHash, gameConfigHash, true, RequestLogLevel.Url,
                PlayerEventSender.PlayerEventEndpoint.User);
            spRegisterUserRequestDto.clientSecret = "";
            spRegisterUserRequestDto.password = "";
            SPLogger.LogDebug(Json.SerializeObject(spRegisterUserRequestDto));
        }

        public void AnonymousConnect(string userId, string clientSecret, DeviceDataInfoForTracking deviceDataInfo,
            string universeHash,
            string gameConfigHash, EventCallback<ConnectResponseDto> callback)
        {
            var connectRequest = new ConnectRequestDto(userId, clientSecret, new DeviceDataDto(deviceDataInfo));
            // The anonymous connect carries no password, so only the client secret needs blanking
            // before the debug log.
            SendPlayerEvent("CONNECT", connectRequest, callback,
                universeHash, gameConfigHash, true, RequestLogLevel.Url,
                PlayerEventSender.PlayerEventEndpoint.User);
            connectRequest.clientSecret = "";
            SPLogger.LogDebug(Json.SerializeObject(connectRequest));
        }

        public void RegisterNewUser(string clientSecret, DeviceDataInfoForTracking deviceDataInfo,
            string universeHash,
            string gameConfigHash, EventCallback<ConnectResponseDto> callback)
        {
            var registerUserRequest = new RegisterUserRequestDto(clientSecret, new DeviceDataDto(deviceDataInfo));
            // REGISTER_USER uses the Open endpoint because there is no user id before
            // registration; the DTO is built without one.
            SendPlayerEvent("REGISTER_USER", registerUserRequest,
                callback, universeHash, gameConfigHash, true, RequestLogLevel.Url,
                PlayerEventSender.PlayerEventEndpoint.Open);
            registerUserRequest.clientSecret = "";

            SPLogger.LogDebug(Json.SerializeObject(registerUserRequest));
        }

        public void FacebookConnect(string userId, string clientSecret, string fbUserId, string fbAccessToken,
            EventCallback<ConnectResponseDto> callback)
        {
            var fbConnectRequestDto = new FbConnectRequestDto(userId, clientSecret, fbUserId, fbAccessToken);
            // Sent with null universe and game config hashes, unlike the other connect flows.
            SendPlayerEvent("FB_CONNECT", fbConnectRequestDto, callback, null, null, true, RequestLogLevel.Url,
                PlayerEventSender.PlayerEventEndpoint.User);
            // Both the client secret and the Facebook access token are blanked before logging,
            // after the body has already been serialized and sent.
            fbConnectRequestDto.clientSecret = "";
            fbConnectRequestDto.fbAccessToken = "";
            SPLogger.LogDebug(Json.SerializeObject(fbConnectRequestDto));
        }
    }
}
