/*
 * Connect reply whose only content is the nested userData object.
 */
using Sytebex.ClientSdk.Web.DTO.Response.Common;
using Sytebex.Core.Utils;

namespace Sytebex.ClientSdk.Web.DTO.Response
{
    public class ConnectResponseDto
    {
        public UserDataDto userData;

        [Preserve]
        public ConnectResponseDto()
        {
        }
    }
}
