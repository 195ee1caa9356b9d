/*
 * Result of one event. eventResponseData stays an untyped JToken so it can later be deserialized
 * into a caller-chosen type.
 */
using Sytebex.Core.Utils;

namespace Sytebex.ClientSdk.Web.DTO.Response.Common
{
    public class EventResultDto
    {
        public string eventId;
        public string eventResultType;
        public FailureDto failure;
        public Newtonsoft.Json.Linq.JToken eventResponseData;

        [Preserve]
        public EventResultDto()
        {
        }
    }
}
