/*
 * Failure part of an event result: a failure type plus nested data holding a type, a message, a
 * debug message and a skipUploadLogs flag.
 */
using Sytebex.Core.Utils;

namespace Sytebex.ClientSdk.Web.DTO.Response.Common
{
    public class FailureDto
    {
        public string failureType;
        public FailureDataDto failureData;

        [Preserve]
        public FailureDto()
        {
        }

        public class FailureDataDto
        {
            public string type;
            public string message;
            public string debugMessage;
            public bool skipUploadLogs;

            [Preserve]
            public FailureDataDto()
            {
            }
        }
    }
}
