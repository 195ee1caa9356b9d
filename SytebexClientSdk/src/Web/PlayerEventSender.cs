/*
 * Sends player events to the player service as HTTP POSTs and turns the raw replies into results
 * for callers. Each SendPlayerEvent overload first asks GetSubEndpoint for a path chosen by
 * PlayerEventEndpoint. That lookup reads the current user id from the saved client data and the
 * session id from SessionHandler, and when the path can't be built nothing is sent.
 * DoSendPlayerEvent then wraps the request DTO with the event type, hashes, flags and a client
 * timestamp and hands it to WebSender. The two callback overloads are built on the bool-returning
 * one: they deserialize the reply and turn a non-success event result into an Error.
 */
using Newtonsoft.Json;
using Sytebex.ClientSdk.API;
using Sytebex.ClientSdk.API.DataTypes;
using Sytebex.ClientSdk.Session;
using Sytebex.ClientSdk.Web.DTO;
using Sytebex.ClientSdk.Web.DTO.Response;
using Sytebex.source.ClientSdk.Config;
using Sytebex.Core.Extensions;
using Sytebex.Core.Utils;
using Sytebex.UnityCommon.Json;
using Sytebex.UnityCommon.Logging;

namespace Sytebex.ClientSdk.Web
{
    public class PlayerEventSender
    {
        /// <summary>
        /// Picks the path prefix and so which identity checks an event must pass: Open needs
        /// nothing, User needs a saved user id, Session needs both a user id and a session id.
        /// </summary>
        public enum PlayerEventEndpoint
        {
            Session,
            User,
            Open,
        }

        private readonly WebSender webSender;
        private readonly IServiceEndpointData serviceEndpointData;
        private readonly IClientSaveData clientSaveData;

        public PlayerEventSender(WebSender webSender, IServiceEndpointData serviceEndpointData,
            IClientSaveData clientSaveData)
        {
            this.webSender = webSender;
            this.serviceEndpointData = serviceEndpointData;
            this.clientSaveData = clientSaveData;
        }

        /// <summary>
        /// Builds the path that is appended to the player service URL, or returns null to mean the
        /// event must not be sent. For example, user id "u1" and session id "s9" with Session give
        /// "/player2/userId/u1/sessionId/s9". A null or empty id logs a warning naming the event
        /// type and yields null. The user id is read again from saved data on each use rather than
        /// cached here.
        /// </summary>
        private string GetSubEndpoint(string playerEventType, PlayerEventEndpoint playerEventEndpoint)
        {
            switch (playerEventEndpoint)
            {
                case PlayerEventEndpoint.Open:
                    return "/player2/";
                case PlayerEventEndpoint.User:
                    if (string.IsNullOrEmpty(GetUserId()))
                    {
                        SPLogger.LogWarning("User not logged in, not sending playerEvent: " + playerEventType +
                                           " UserId: " + GetUserId());
                        return null;
                    }
                    return "/player2/userId/" + GetUserId();
                case PlayerEventEndpoint.Session:
                    if (string.IsNullOrEmpty(GetUserId()) || string.IsNullOrEmpty(SessionHandler.SessionId))
                    {
                        SPLogger.LogWarning(
                            "User not logged in, or session not acquired, not sending playerEvent: " + playerEventType +
                            " UserId: " + GetUserId() + " SessionId: " + SessionHandler.SessionId);
                        return null;
                    }
                    return "/player2/userId/" + GetUserId() + "/sessionId/" + SessionHandler.SessionId;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns false when no sub-endpoint can be built, without sending and without invoking
        /// wwwCallback. True only means the request was handed to WebSender, not that the server
        /// accepted the event.
        /// </summary>
        public bool SendPlayerEvent<RequestT>(string playerEventType, RequestT requestDto, RawWebCallback wwwCallback,
            string universeHash, string gameConfigHash, bool trackingEnabled, bool cheat, bool truncateVerboseLog,
            RequestLogLevel requestLogLevel = RequestLogLevel.Full,
            PlayerEventEndpoint playerEventEndpoint = PlayerEventEndpoint.Session) where RequestT : class
        {
            var subEndpoint = GetSubEndpoint(playerEventType, playerEventEndpoint);
            if (subEndpoint == null)
            {
                return false;
            }

            DoSendPlayerEvent(playerEventType, requestDto, wwwCallback, subEndpoint, universeHash, gameConfigHash,
                trackingEnabled, cheat, truncateVerboseLog, requestLogLevel);
            return true;
        }

        public void SendPlayerEvent<RequestT>(string playerEventType, RequestT requestDto, string universeHash,
            string gameConfigHash, EventCallback callback, bool isTrackingEnabled,
            bool truncateVerboseLog = false, bool cheat = false, RequestLogLevel requestLogLevel = RequestLogLevel.Full,
            PlayerEventEndpoint playerEventEndpoint = PlayerEventEndpoint.Session) where RequestT : class
        {
            // The reply is parsed as an event result with no payload. The callback gets null on
            // success, an Error built from the failure field when the server reports another
            // result type, or the transport error unchanged. It is not called when DelegateHelper
            // rejects it.
            SendPlayerEvent(playerEventType, requestDto, (responseString, error) =>
            {
                if (DelegateHelper.IsValidCallback(callback))
                {
                    if (error == null)
                    {
                        var eventResponse =
                            PlayerEventResponseDeserializer.DeserializeEmptyPlayerEventResult(responseString);
                        if (eventResponse.eventResultType == PlayerEventResponseDeserializer.eventResultSuccess)
                        {
                            callback(null);
                        }
                        else
                        {
                            callback(new Error(eventResponse.failure));
                        }
                    }
                    else
                    {
                        callback(error);
                    }
                }
            }, universeHash, gameConfigHash, isTrackingEnabled, cheat, truncateVerboseLog, requestLogLevel,
                playerEventEndpoint);
        }

        /// <summary>
        /// Works like the payload-less overload, but on success the result is deserialized as
        /// ResponseT and passed first. When no path can be built, the callback gets an
        /// invalid_session "Not connected" error, so the caller still hears back even though no
        /// request went out.
        /// </summary>
        public void SendPlayerEvent<ResponseT, RequestT>(string playerEventType, RequestT requestDto, string universeHash,
            string gameConfigHash, EventCallback<ResponseT> callback, bool isTrackingEnabled = true,
            bool truncateVerboseLog = false,
            bool cheat = false, RequestLogLevel requestLogLevel = RequestLogLevel.Full,
            PlayerEventEndpoint playerEventEndpoint = PlayerEventEndpoint.Session)
            where ResponseT : class
            where RequestT : class
        {
            // The true case needs no work here because replies are handled inside the lambda; only
            // the false branch below reports anything.
            if (SendPlayerEvent(playerEventType, requestDto, (responseString, error) =>
            {
                if (DelegateHelper.IsValidCallback(callback))
                {
                    if (error == null)
                    {
                        var eventResponse =
                            PlayerEventResponseDeserializer.DeserializePlayerEvent2<ResponseT>(
                                responseString);
                        if (eventResponse.eventResultType == PlayerEventResponseDeserializer.eventResultSuccess)
                        {
                            callback(eventResponse.eventResult, null);
                        }
                        else
                        {
                            callback(null, new Error(eventResponse.failure));
                        }
                    }
                    else
                    {
                        callback(null, error);
                    }
                }
            }, universeHash, gameConfigHash, isTrackingEnabled, cheat, truncateVerboseLog, requestLogLevel,
                playerEventEndpoint))
            {
            }
            else
            {
                if (DelegateHelper.IsValidCallback(callback))
                {
                    callback(null, new Error(ErrorCodes.invalid_session, "Not connected"));
                }
            }
        }


        /// <summary>
        /// The request body is serialized to a string synchronously, before the POST is queued, so
        /// changes to requestDto after this call returns don't alter what is sent. The timestamp is
        /// client UTC time from TimeManager in milliseconds since 1970.
        /// </summary>
        private void DoSendPlayerEvent<RequestT>(string playerEventType, RequestT requestDto,
            RawWebCallback responseCallback, string playerSubEndpoint, string universeHash,
            string gameConfigHash, bool trackingEnabled, bool cheat, bool truncateVerboseLog,
            RequestLogLevel requestLogLevel = RequestLogLevel.Full) where RequestT : class
        {
            var eventWrapper = new PlayerEventWrapper<RequestT>
            {
                playerEvent = new PlayerEventRequest<RequestT>(playerEventType, requestDto, universeHash,
                    gameConfigHash,
                    TimeManager.CurrentClientTimeUtc().ToMillisSince1970(), trackingEnabled, cheat)
            };

            // The full URL is the PlayerService base followed by the sub-endpoint. The request
            // uses an 8000 ms timeout, JSON content type and GzipReceive, logs timeouts, and asks
            // for no WwwRequest handle.
            webSender.PostRawResponse(serviceEndpointData.PlayerService + playerSubEndpoint,
                Json.SerializeIgnoreDefaults(eventWrapper),
                responseCallback, 8000, null, "application/json", truncateVerboseLog, requestLogLevel,
                ResponseLogLevel.Full, WwwWebHelper.RequestCompressionMode.GzipReceive, true, false);
        }

        /// <summary>
        /// Reads the user id fresh from the saved user data on every call, so login or logout is
        /// reflected immediately.
        /// </summary>
        private string GetUserId()
        {
            return clientSaveData.GetUserData().userId;
        }
    }
}
