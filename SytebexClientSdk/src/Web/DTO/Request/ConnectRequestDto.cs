/*
 * Connect request body pairing a user ID and client secret with the device description from
 * DeviceDataDto.
 */
namespace Sytebex.ClientSdk.Web.DTO.Request
{
    public class ConnectRequestDto
    {
        public string userId;
        public string clientSecret;
        public DeviceDataDto deviceData;

        public ConnectRequestDto(string userId, string clientSecret, DeviceDataDto deviceData)
        {
            this.userId = userId;
            this.clientSecret = clientSecret;
            this.deviceData = deviceData;
        }
    }
}
