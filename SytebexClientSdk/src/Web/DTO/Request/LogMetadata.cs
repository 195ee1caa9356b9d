/*
 * Describes one uploaded log and renders it as a plain-text header: each field becomes a
 * name=value line, followed by a dashed separator and the free-form debug data. As a struct it is
 * copied on assignment. logId, logDate and additionalDebugData are private and readonly, so after
 * construction they are read only through the header text.
 */
using System;
using System.Text;

namespace Sytebex.ClientSdk.Web.DTO.Request
{
    public struct LogMetadata
    {
        public string deviceName;
        public string deviceType;
        public string userId;
        public string universeVersion;
        public string gameConfigVersion;
        public LogCategory logCategory;
        public UploadType uploadType;
        public InputSource inputSource;
        public string errorType;
        public string os;
        public string clientVersion;
        public string contentHash;
        public string eventId;

        public string filename;

        /// <summary>
        /// Set only by the constructor; default(LogMetadata) leaves these null and
        /// DateTime.MinValue.
        /// </summary>
        private readonly string logId;
        private readonly DateTime logDate;
        private readonly string additionalDebugData;

        /// <summary>
        /// Parameter order differs from field order (errorType before inputSource,
        /// additionalDebugData in the middle), so positional arguments must follow this signature.
        /// </summary>
        public LogMetadata(string deviceName, string deviceType, string userId, string universeVersion, string gameConfigVersion, LogCategory logCategory, UploadType uploadType, string errorType, InputSource inputSource, string additionalDebugData, string os, string clientVersion, string contentHash, DateTime logDate, string eventId, string logId, string filename)
        {
            this.deviceName = deviceName;
            this.deviceType = deviceType;
            this.userId = userId;
            this.universeVersion = universeVersion;
            this.gameConfigVersion = gameConfigVersion;
            this.logCategory = logCategory;
            this.uploadType = uploadType;
            this.errorType = errorType;
            this.inputSource = inputSource;
            this.additionalDebugData = additionalDebugData;
            this.os = os;
            this.clientVersion = clientVersion;
            this.contentHash = contentHash;
            this.logDate = logDate;
            this.eventId = eventId;
            this.logId = logId;
            this.filename = filename;
        }

        public string ToLogHeaderFormat()
        {
            StringBuilder sb = new StringBuilder();
            // A null string field appends only the line break, leaving a line such as "userId="
            // with no value.
            sb.Append("deviceName=").AppendLine(deviceName);
            sb.Append("deviceType=").AppendLine(deviceType);
            sb.Append("userId=").AppendLine(userId);
            sb.Append("universeVersion=").AppendLine(universeVersion);
            sb.Append("gameConfigVersion=").AppendLine(gameConfigVersion);
            // Enum fields print their member names.
            sb.Append("logCategory=").AppendLine(logCategory.ToString());
            sb.Append("uploadType=").AppendLine(uploadType.ToString());
            sb.Append("inputSource=").AppendLine(inputSource.ToString());
            sb.Append("errorType=").AppendLine(errorType);
            sb.Append("os=").AppendLine(os);
            sb.Append("clientVersion=").AppendLine(clientVersion);
            sb.Append("contentHash=").AppendLine(contentHash);
            // DateTime.ToString uses the current culture, so the date format varies between
            // devices.
            sb.Append("logDate=").AppendLine(logDate.ToString());
            sb.Append("eventId=").AppendLine(eventId);
            sb.Append("logId=").AppendLine(logId);
            sb.Append("filename=").AppendLine(filename);
            sb.AppendLine("----------");
            // Debug data follows the separator without a prefix and may span several lines.
            sb.AppendLine(additionalDebugData);

            return sb.ToString();
        }
    }
}
