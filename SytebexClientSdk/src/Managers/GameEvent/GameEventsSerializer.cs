/*
 * Builds the request body for one batch. The events and the install id are wrapped in the same
 * queue type that is saved to disk, then serialized without default values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Sytebex.UnityCommon.Json;
using Sytebex.ClientSdk.Web.DTO.GameEvent;
using SytebexDataTypes = Sytebex.ClientSdk.API.DataTypes;

namespace Sytebex.ClientSdk.Managers.GameEvent
{
    public static class  GameEventsSerializer
    {
        public static string SerializeEventList(List<SytebexDataTypes.GameEvent> gameEvents, string installId)
        {
            var gameEventQueue = new GameEventQueue
            {
                gameEvents = gameEvents,
                installId = installId
            };
            return Json.SerializeIgnoreDefaults(gameEventQueue);
        }
    }
}
