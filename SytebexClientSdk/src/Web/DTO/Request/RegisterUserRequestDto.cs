/*
 * Registration body with only a client secret and device data; unlike the connect body it carries
 * no user ID.
 */
namespace Sytebex.ClientSdk.Web.DTO.Request
{
    public class RegisterUserRequestDto
    {
        public string clientSecret;
        public DeviceDataDto deviceData;

        public RegisterUserRequestDto(string clientSecret, DeviceDataDto deviceData)
        {
            this.clientSecret = clientSecret;
            this.deviceData = deviceData;
        }
    }
}
