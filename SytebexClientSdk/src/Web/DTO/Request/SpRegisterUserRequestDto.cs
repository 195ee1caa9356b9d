/*
 * Registration body carrying user ID, client secret, spUsername, password and device data. Its
 * fields match SpConnectRequestDto one for one, and the constructor copies each argument
 * unchanged.
 */
namespace Sytebex.ClientSdk.Web.DTO.Request
{
    public class SpRegisterUserRequestDto
    {
        public string userId;
        public string clientSecret;
        public string spUsername;
        public string password;
        public DeviceDataDto deviceData;

        public SpRegisterUserRequestDto(string userId, string clientSecret, string spUsername, string password, DeviceDataDto deviceData)
        {
            this.userId = userId;
            this.clientSecret = clientSecret;
            this.spUsername = spUsername;
            this.password = password;
            this.deviceData = deviceData;
        }
    }
}
