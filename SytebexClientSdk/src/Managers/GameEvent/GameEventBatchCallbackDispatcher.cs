/*
 * Hands the per-event results of one sent batch back to the callbacks of the events that were in
 * it. Each sent event is matched to its result by event id and turned into an error through
 * GameEventErrorExtractor. Its callback then gets the response data as a string plus that error.
 */
using System.Collections.Generic;
using Sytebex.ClientSdk.Web.DTO.Response;
using Sytebex.ClientSdk.Web.DTO.Response.Common;
using Sytebex.Core.Utils;
using Sytebex.UnityCommon.Json;
using SytebexDataTypes= Sytebex.ClientSdk.API.DataTypes;

namespace Sytebex.ClientSdk.Managers.GameEvent
{
    public class GameEventBatchCallbackDispatcher
    {
        public void DispatchCallbacks(List<SytebexDataTypes.GameEvent> gameEventsSent, GameEventResults gameEventResults)
        {
            foreach (var gameEvent in gameEventsSent)
            {
                // With no result for this id, an empty result stands in, which reads as an error
                // with an empty code.
                var resultDto = FindMatchingResult(gameEventResults, gameEvent.eventId) ?? new EventResultDto();
                var error = GameEventErrorExtractor.GetError(resultDto);
                // Events without a valid callback are skipped, although their result has already
                // been looked up.
                if (gameEvent.callback.IsValidCallback())
                    gameEvent.callback(resultDto.eventResponseData.IsNullOrEmpty() ? string.Empty : resultDto.eventResponseData.ToString(), error);
            }
        }

        /// <summary>
        /// Linear scan in the server's order; with duplicate ids the first result wins.
        /// </summary>
        private EventResultDto FindMatchingResult(GameEventResults eventResults, string eventId)
        {
            for (int i = 0; i < eventResults.eventResults.Count; i++)
            {
                var eventResultDto = eventResults.eventResults[i];
                if (eventResultDto.eventId == eventId)
                    return eventResultDto;
            }
            return null;
        }
    }
}
