/*
 * User identity from a connect reply: the session ID and the user ID.
 */
using Sytebex.Core.Utils;

namespace Sytebex.ClientSdk.Web.DTO.Response.Common
{
    public class UserDataDto
    {
        public string sessionId;
        public string userId;

        [Preserve]
        public UserDataDto()
        {
        }
    }
}
