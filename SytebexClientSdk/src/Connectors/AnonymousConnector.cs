/*
 * Connects as an anonymous user: it sends the saved user id and client secret, device tracking
 * data and the two hashes to the user service. The result comes back only through the callback. On
 * success, the session id goes into the static SessionHandler, and the saved user data takes the
 * server's user id and the Anonymous type and is persisted. onConnectCompleted then reports the
 * id, or null and the error on failure.
 */
using Sytebex.ClientSdk.API;
using Sytebex.ClientSdk.API.DataTypes;
using Sytebex.ClientSdk.Config;
using Sytebex.ClientSdk.Session;
using Sytebex.ClientSdk.Web;
using Sytebex.ClientSdk.Web.DTO.Response;

namespace Sytebex.ClientSdk.Connectors
{
	/// <summary>
	/// Handles connecting to gateway with Anonymous Id.
	/// </summary>
	public class AnonymousConnector
	{
		private readonly UserServiceClient userServiceClient;
		private readonly IClientSaveData clientSaveData;

		/// <summary>
		/// Defaults to an empty lambda, so invoking it never needs a null check.
		/// </summary>
		public ConnectCompleted onConnectCompleted = (string userId, Error error) => {};

		private readonly string gameVersion;
		
		public AnonymousConnector(UserServiceClient userServiceClient, IClientSaveData clientSaveData, string gameVersion) {
			this.userServiceClient = userServiceClient;
			this.clientSaveData = clientSaveData;
			this.gameVersion = gameVersion;
		}

		/// <summary>
		/// Connects to gateway with anonymous user id.
		/// </summary>
		/// <param name="universeHash"></param>
		/// <param name="gameConfigHash"></param>
		public void Connect(string universeHash, string gameConfigHash) {
			userServiceClient.AnonymousConnect(
				clientSaveData.GetUserData().userId,
				clientSaveData.GetUserData().clientSecret,

				DeviceData.GetDeviceDataInfoForTracking(gameVersion),
				universeHash,
				gameConfigHash,

				new EventCallback<ConnectResponseDto>(delegate (ConnectResponseDto dto, Error error) {
					if (error == null) {
						//Save session ID and client secret:
						SessionHandler.SessionId = dto.userData.sessionId;
						clientSaveData.GetUserData().clientSecret = clientSaveData.GetUserData().clientSecret;

						// The server's id replaces whatever local id was sent, for example an
						// empty one on first run.
						clientSaveData.GetUserData().userId = dto.userData.userId;
						clientSaveData.GetUserData().userType = UserType.Anonymous;
						clientSaveData.Save();

						// Runs after Save, so handlers see persisted user data.
						onConnectCompleted(dto.userData.userId, null);
					} else {
						onConnectCompleted(null, error);
					}
				})
			);
		}
	}
}
