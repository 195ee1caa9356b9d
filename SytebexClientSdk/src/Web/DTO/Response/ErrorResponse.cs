/*
 * Error body parsed by WwwWebHelper.GetErrorFromResponse into an Error.
 */
using Sytebex.Core.Utils;

namespace Sytebex.ClientSdk.Web.DTO.Response
{
    public class ErrorResponse
    {
        public string errorCode;
        public string message;

        [Preserve]
        public ErrorResponse()
        {
        }
    }
}
