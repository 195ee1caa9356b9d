/*
 * One player's profile: user ID, display name, picture URL, last started and completed locations,
 * and level.
 */
using Sytebex.Core.Utils;

namespace Sytebex.ClientSdk.Web.DTO.Response
{
    public class PlayerProfileResponse
    {
        public string userId;
        public string displayName;
        public string profilePictureUrl;
        public string lastCompletedLocation;
        public string lastStartedLocation;
        public int playerLevel;

        [Preserve]
        public PlayerProfileResponse()
        {
        }
    }
}
