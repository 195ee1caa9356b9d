/*
 * Wraps the game backend's HTTP calls in typed methods whose results arrive through callbacks.
 * Player state is fetched as a GET_PLAYER event sent through PlayerEventSender to the session
 * endpoint. Universe and game config downloads and game event batch uploads go straight to
 * WebSender. Their URLs are built from the base addresses in IServiceEndpointData plus a path
 * holding a version or the user and session ids.
 */
using Newtonsoft.Json.Linq;
using Sytebex.Core.Utils;
using Sytebex.UnityCommon;
using Sytebex.UnityCommon.Logging;
using Sytebex.ClientSdk.API;
using Sytebex.source.ClientSdk.Config;

namespace Sytebex.ClientSdk.Web {
	public class GameServiceClient  {
    	private readonly WebSender webSender;
        private readonly IServiceEndpointData serviceEndpointData;
        private readonly PlayerEventSender playerEventSender;

        public GameServiceClient(WebSender webSender, IServiceEndpointData serviceEndpointData, PlayerEventSender playerEventSender) {
            this.webSender = webSender;
            this.serviceEndpointData = serviceEndpointData;
            this.playerEventSender = playerEventSender;
        }

    	public class GetPlayerResponseDto {
    		/// <summary>
    		/// Kept as raw JSON so the caller decides how to parse the player.
    		/// </summary>
    		public JRaw player;

            [Preserve]
            public GetPlayerResponseDto() {
            }
    	}

        /// <summary>
        /// GET_PLAYER carries no request fields.
        /// </summary>
        public class GetPlayerRequestDto {}

        public void GetPlayerState( string universeVersion, string gameConfigHash, EventCallback<GetPlayerResponseDto> callback) {
            // The event is tagged with the universe version and game config hash the client
            // currently holds.
            playerEventSender.SendPlayerEvent("GET_PLAYER", new GetPlayerRequestDto(), universeVersion, gameConfigHash, callback, true, false, false, RequestLogLevel.Full, PlayerEventSender.PlayerEventEndpoint.Session);
        }

        public void GetUniverse(string universeVersion, RawWebCallback callback) {
            // Universe data is fetched from the DebugService base, while game config below comes
            // from PlayerService.
            webSender.GetRawResponse(serviceEndpointData.DebugService + "/universe/version/" + universeVersion, callback, null, false, RequestLogLevel.Full, ResponseLogLevel.Full);
        }

        public void GetGameConfig(string gameConfigVersion, RawWebCallback callback) {
            webSender.GetRawResponse(serviceEndpointData.PlayerService + "/config/game/" + gameConfigVersion, callback, null, false, RequestLogLevel.Full, ResponseLogLevel.Full);
        }

        public void GameEventBatch(string gameEventBatchData, string userId, string sessionId, int timeoutMs, RawWebCallback callback) {
            // For user u1 and session s1 this posts to GameEventService plus
            // /game3/userId/u1/sessionId/s1, sending a JSON body gzip-compressed both ways with
            // the caller's timeout.
            webSender.PostRawResponse(serviceEndpointData.GameEventService + "/game3/userId/" + userId + "/sessionId/" + sessionId, gameEventBatchData, callback, timeoutMs, null, "application/json", false, RequestLogLevel.Full, ResponseLogLevel.Full, WwwWebHelper.RequestCompressionMode.GzipSendAndReceive, true, false);
        }
    }
}
