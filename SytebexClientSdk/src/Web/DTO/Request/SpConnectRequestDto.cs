/*
 * Connect body that adds an spUsername and password to the user ID, client secret and device data.
 * All five are public fields, set once by the constructor and serialized as given.
 */
namespace Sytebex.ClientSdk.Web.DTO.Request
{
    public class SpConnectRequestDto
    {
        public string userId;
        public string clientSecret;
        public string spUsername;
        public string password;
        public DeviceDataDto deviceData;

        public SpConnectRequestDto(string userId, string clientSecret, string spUsername, string password, DeviceDataDto deviceData)
        {
            this.userId = userId;
            this.clientSecret = clientSecret;
            this.spUsername = spUsername;
            this.password = password;
            this.deviceData = deviceData;
        }
    }
}
