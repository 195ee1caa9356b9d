/*
 * Batch of game events sent with the install ID; the list starts empty rather than null.
 */
using System.Collections.Generic;
using Sytebex.ClientSdk.API.DataTypes;

namespace Sytebex.ClientSdk.Web.DTO.GameEvent
{
    public class GameEventQueue
    {
        public string installId;
        public List<Sytebex.ClientSdk.API.DataTypes.GameEvent> gameEvents = new List<API.DataTypes.GameEvent>();
    }
}
