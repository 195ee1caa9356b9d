/*
 * Outer envelope of a player event reply, holding the single eventResult object.
 */
using Sytebex.Core.Utils;

namespace Sytebex.ClientSdk.Web.DTO.Response
{
    public class PlayerEventResultWrapper
    {
        public Common.EventResultDto eventResult;

        [Preserve]
        public PlayerEventResultWrapper()
        {
        }
    }
}
