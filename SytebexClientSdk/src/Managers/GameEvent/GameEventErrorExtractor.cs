/*
 * Turns server event results into SDK errors. GetError decides per result: the success type gives
 * no error, a failure gives an error built from it, and anything else gives an error with an empty
 * code. The wrapper pairs that error with the result type, event id and skip-upload-logs flag.
 * GetAllGameEventErrorsWithWrapper collects wrappers for every failed result of a batch.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Sytebex.ClientSdk.Web.DTO.Response;
using Sytebex.ClientSdk.Web.DTO.Response.Common;
using Sytebex.UnityCommon.Logging;
using SytebexDataTypes = Sytebex.ClientSdk.API.DataTypes;


namespace Sytebex.ClientSdk.Managers.GameEvent
{
    public class GameEventErrorWrapper
    {
        public string eventResultType;
        public SytebexDataTypes.Error error;
        public string eventId;
        /// <summary>
        /// True only when the result carries failure data that sets the flag.
        /// </summary>
        public bool skipUploadLogs;

        public GameEventErrorWrapper(SytebexDataTypes.Error error, string eventResultType, string eventId, bool skipUploadLogs)
        {
            this.error = error;
            this.eventResultType = eventResultType;
            this.eventId = eventId;
            this.skipUploadLogs = skipUploadLogs;
        }
    }

    public static class GameEventErrorExtractor
    {
        public static List<GameEventErrorWrapper> GetAllGameEventErrorsWithWrapper(GameEventResults gameEventResults)
        {
            var errorWrapers = new List<GameEventErrorWrapper>();
            // Keeps the server's order and leaves out successful results, so an empty list means
            // every result succeeded.
            foreach (var eventResult in gameEventResults.eventResults)
            {
                var wrap = GetGameEventErrorWrapper(eventResult);
                if (wrap != null)
                    errorWrapers.Add(wrap);
            }
            return errorWrapers;
        }

        public static GameEventErrorWrapper GetGameEventErrorWrapper(EventResultDto eventResultDto)
        {
            var error = GetError(eventResultDto);
            var skipUploadLogs = eventResultDto.failure != null && eventResultDto.failure.failureData != null && eventResultDto.failure.failureData.skipUploadLogs;
            if (error != null)
                return new GameEventErrorWrapper(error, eventResultDto.eventResultType, eventResultDto.eventId, skipUploadLogs);

            return null;
        }

        public static SytebexDataTypes.Error GetError(EventResultDto eventResultDto)
        {
            if(eventResultDto.eventResultType == PlayerEventResponseDeserializer.eventResultSuccess)
                return null;

            if (eventResultDto.failure != null)
                return new SytebexDataTypes.Error(eventResultDto.failure);

            // A result that is neither a success nor carries a failure, including the empty
            // placeholder result the dispatcher creates, still counts as an error.
            return new SytebexDataTypes.Error(string.Empty, null);
        }
    }
}
