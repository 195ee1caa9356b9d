/*
 * Connects with the saved studio-account username and password, along with the saved user id,
 * client secret, device tracking data and the two hashes. The outcome arrives in the callback. On
 * success, the session id is stored in SessionHandler, and the saved user data gets the returned
 * user id and the PG type and is saved before onConnectCompleted fires. On error, only the error
 * is reported, with a null user id, and nothing is saved.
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
	/// Handles connecting to gateway with a studio account.
	/// </summary>
	public class SpConnector
	{
		private readonly UserServiceClient userServiceClient;
		private readonly IClientSaveData clientSaveData;
		
		/// <summary>
		/// An empty default, so the callback can be invoked without a null check.
		/// </summary>
		public ConnectCompleted onConnectCompleted = (string userId, Error error) => {};

		private readonly string gameVersion;

		public SpConnector(UserServiceClient userServiceClient, IClientSaveData clientSaveData, string gameVersion) {
			this.userServiceClient = userServiceClient;
			this.clientSaveData = clientSaveData;
			this.gameVersion = gameVersion;
		}

		/// <summary>
		/// Connects to gateway with a studio account.
		/// </summary>
		/// <param name="universeHash"></param>
		/// <param name="gameConfigHash"></param>
		public void Connect(string universeHash, string gameConfigHash) {
			userServiceClient.SpConnect(
				clientSaveData.GetUserData().userId,
				clientSaveData.GetUserData().clientSecret,

				clientSaveData.GetUserData().pgUsername,
				clientSaveData.GetUserData().pgPassword,

				DeviceData.GetDeviceDataInfoForTracking(gameVersion),
				universeHash,
				gameConfigHash,
				
				new EventCallback<ConnectResponseDto>(delegate (ConnectResponseDto dto, Error error) {
					if (error == null) {
						// Set before onConnectCompleted, so handlers already have the session id.
						SessionHandler.SessionId = dto.userData.sessionId;
						clientSaveData.GetUserData().userId = dto.userData.userId;
						clientSaveData.GetUserData().userType = UserType.PG;
						clientSaveData.Save();

						onConnectCompleted(dto.userData.userId, null);
					} else {
						onConnectCompleted(null, error);
					}
				})
			);
		}
	}
}
