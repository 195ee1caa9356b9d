/*
 * Store for persisted user data with save, reload-from-file and clear-and-save operations.
 */
namespace Sytebex.ClientSdk
{
	public delegate void UserDataSaved(string newUserId);

	public interface IClientSaveData
	{
		event UserDataSaved onUserDataSaved;
		UserData GetUserData();
		void Save();
		void ReloadUserDataFromFile();
		void ClearAndSaveUserData();
	}
}
