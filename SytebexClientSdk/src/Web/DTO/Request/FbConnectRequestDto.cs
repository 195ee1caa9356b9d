namespace Sytebex.ClientSdk.Web.DTO.Request
{
    /// <summary>
    /// Sign-in with a Facebook login. Send with a body-free log level so the secrets are not
    /// logged.
    /// </summary>
    public class FbConnectRequestDto
    {
        public string userId;
        public string clientSecret;
        public string fbUserId;
        public string fbAccessToken;

        public FbConnectRequestDto(string userId, string clientSecret, string fbUserId, string fbAccessToken)
        {
            this.userId = userId;
            this.clientSecret = clientSecret;
            this.fbUserId = fbUserId;
            this.fbAccessToken = fbAccessToken;
        }
    }
}
