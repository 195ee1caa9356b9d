/*
 * Reply listing player profiles; the list stays null when the JSON has no playerProfiles.
 */
using System.Collections.Generic;
using Sytebex.Core.Utils;

namespace Sytebex.ClientSdk.Web.DTO.Response
{
    public class ListPlayersResponse
    {
        public List<PlayerProfileResponse> playerProfiles;

        [Preserve]
        public ListPlayersResponse()
        {
        }
    }
}
