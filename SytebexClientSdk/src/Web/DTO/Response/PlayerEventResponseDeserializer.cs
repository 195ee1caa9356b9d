/*
 * Turns a player event reply into usable data in two passes. First the outer JSON is read into
 * PlayerEventResultWrapper, which keeps the payload as a JToken. Then that token's text is
 * deserialized into the caller's type. The three entry points differ in what they keep: the
 * payload alone, the payload with type and failure, or only type and failure.
 */
using Sytebex.UnityCommon.Json;
using Sytebex.ClientSdk.Web.DTO.Response.Common;

namespace Sytebex.ClientSdk.Web.DTO.Response
{
    public static class PlayerEventResponseDeserializer
    {
        public const string eventResultSuccess = "SUCCESS";

        /// <summary>
        /// Reads the payload without looking at eventResultType, so the reply must include
        /// eventResult and eventResponseData or the dereference throws.
        /// </summary>
        public static ResponseT DeserializePlayerEvent<ResponseT>(string playerEventResultString)
            where ResponseT : class
        {
            var playerEventResult = Json.DeserializeObject<PlayerEventResultWrapper>(playerEventResultString);
            return Json.DeserializeObject<ResponseT>(playerEventResult.eventResult.eventResponseData.ToString());
        }

        public static PlayerEventResult<ResponseT> DeserializePlayerEvent2<ResponseT>(string playerEventResultString)
            where ResponseT : class
        {
            var playerEventResultWrapper = Json.DeserializeObject<PlayerEventResultWrapper>(playerEventResultString);
            var playerEventResult = new PlayerEventResult<ResponseT>();
            playerEventResult.eventResultType = playerEventResultWrapper.eventResult.eventResultType;
            playerEventResult.failure = playerEventResultWrapper.eventResult.failure;
            // Ordinal comparison with SUCCESS; any other type, or a missing payload, leaves
            // eventResult null, so failure is the only detail returned.
            if (playerEventResult.eventResultType == eventResultSuccess && playerEventResultWrapper.eventResult.eventResponseData != null)
            {
                playerEventResult.eventResult = Json.DeserializeObject<ResponseT>(playerEventResultWrapper.eventResult.eventResponseData.ToString());
            }

            return playerEventResult;
        }

        /// <summary>
        /// For events with no reply data; any payload is ignored.
        /// </summary>
        public static EmptyPlayerEventResult DeserializeEmptyPlayerEventResult(string playerEventResultString)
        {
            var playerEventResultWrapper = Json.DeserializeObject<PlayerEventResultWrapper>(playerEventResultString);
            var playerEventResult = new EmptyPlayerEventResult();
            playerEventResult.eventResultType = playerEventResultWrapper.eventResult.eventResultType;
            playerEventResult.failure = playerEventResultWrapper.eventResult.failure;

            return playerEventResult;
        }

        public class PlayerEventResult<T>
            where T : class
        {
            public T eventResult;
            public FailureDto failure;
            public string eventResultType;
        }

        public class EmptyPlayerEventResult
        {
            public FailureDto failure;
            public string eventResultType;
        }
    }
}
