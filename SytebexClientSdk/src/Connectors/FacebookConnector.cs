using Sytebex.ClientSdk.API;
using Sytebex.ClientSdk.API.DataTypes;
using Sytebex.ClientSdk.Config;
using Sytebex.ClientSdk.Session;
using Sytebex.ClientSdk.Web;
using Sytebex.ClientSdk.Web.DTO.Response;

namespace Sytebex.ClientSdk.Connectors
{
	/// <summary>
	/// Handles connecting to gateway with Facebook.
	/// </summary>
	public class FacebookConnector
	{
		private readonly UserServiceClient userServiceClient;
		private readonly IClientSaveData clientSaveData;
		private readonly IGameStateSynchronizer gameStateSynchronizer;
		/// <summary>
		/// Starts as an empty delegate so OnFacebookConnect can invoke it with no listener
		/// attached.
		/// </summary>
		public ConnectCompleted onConnectCompleted = (string userId, Error error) => {};
		
		public FacebookConnector(UserServiceClient userServiceClient, IClientSaveData clientSaveData, IGameStateSynchronizer gameStateSynchronizer) {
			this.userServiceClient = userServiceClient;
			this.clientSaveData = clientSaveData;
			this.gameStateSynchronizer = gameStateSynchronizer;
		}

		/// <summary>
		/// Connects to gateway with Facebook.
		/// </summary>
		public void Connect() {
			// Sends local user credentials together with the stored Facebook id and token; the
			// answer goes to OnFacebookConnect.
			userServiceClient.FacebookConnect(
				clientSaveData.GetUserData().userId,
				clientSaveData.GetUserData().clientSecret,

				clientSaveData.GetUserData().fbUserId,
				clientSaveData.GetUserData().fbAuthToken,

				new EventCallback<ConnectResponseDto>(delegate (ConnectResponseDto dto, Error error) {
					if (error == null) {
						OnFacebookConnect(dto.userData.userId, dto.userData.sessionId, null);
					} else {
						OnFacebookConnect(null, null, error);
					}
				})
			);
		}

		private void OnFacebookConnect(string serverUserId, string sessionId, Error error) {
			if (error == null) {
				SessionHandler.SessionId = sessionId;

				//If user is logging in with a different fbUser than was previously logged in (i.e. local user is different from the server user), progress should be reset.
				if (serverUserId != clientSaveData.GetUserData().userId) {
					gameStateSynchronizer.ResetProgression();
				}

				// Saves the server id and Facebook user type only after any reset, so the reset
				// runs against the old local state.
				clientSaveData.GetUserData().userId = serverUserId;
				clientSaveData.GetUserData().userType = UserType.Facebook;
				clientSaveData.Save();

				onConnectCompleted(serverUserId, null);
			} else {
				onConnectCompleted(null, error);
			}
		}
	}
}
