/*
 * Reply to a game event batch: one result per event, with the list starting empty instead of null.
 */
using System.Collections.Generic;
using Sytebex.ClientSdk.Web.DTO.Response.Common;
using Sytebex.Core.Utils;

namespace Sytebex.ClientSdk.Web.DTO.Response
{
    public class GameEventResults
    {
        public List<EventResultDto> eventResults = new List<EventResultDto>();

        [Preserve]
        public GameEventResults()
        {
        }
    }
}
