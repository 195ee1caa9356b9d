/*
 * Copies the tracking fields of a DeviceDataInfoForTracking into a serializable request object
 * field by field, so the request holds the values present at construction.
 */
using Sytebex.ClientSdk.Config;

namespace Sytebex.ClientSdk.Web.DTO.Request
{
    public class DeviceDataDto
    {
        public int signInSourceId;
        public string deviceId;
        public string countryCode;
        public string manufacturer;
        public string model;
        public string os;
        public string buildString;
        public string unityPlatform;

        /// <summary>
        /// A null deviceDataInfo throws NullReferenceException on the first field read.
        /// </summary>
        public DeviceDataDto(DeviceDataInfoForTracking deviceDataInfo)
        {
            signInSourceId = deviceDataInfo.signInSourceId;
            deviceId = deviceDataInfo.deviceId;
            countryCode = deviceDataInfo.countryCode;
            manufacturer = deviceDataInfo.manufacturer;
            model = deviceDataInfo.model;
            os = deviceDataInfo.os;
            buildString = deviceDataInfo.buildString;
            unityPlatform = deviceDataInfo.unityPlatform;
        }
    }
}
