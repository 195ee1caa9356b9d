/*
 * Holds the player's identity and login data as a serializable record and stores it as JSON
 * through SaveLoad, with one file per environment. ClientSaveData loads the record lazily and
 * caches it; Save writes it back and then notifies onUserDataSaved subscribers with the user id.
 * ClearAndSaveUserData replaces the record with an empty one and saves it, and
 * ReloadUserDataFromFile drops the cached copy so the next read comes from disk.
 */
using System.ComponentModel;
using Sytebex.UnityCommon;
using Sytebex.UnityCommon.File;
using Sytebex.UnityCommon.Logging;
using Sytebex.ClientSdk.API;
using Sytebex.ClientSdk.Config;

namespace Sytebex.ClientSdk {
    [System.Serializable]
    public class UserData {
        public string userId;
        public string clientSecret;
        public UserType userType = UserType.Anonymous;
        public string googleUserId;
        public string googleUsername;
        public string gameCenterUserId;
        public string gameCenterUsername;
        public string pgUsername;
        public string pgPassword;
        public string fbUserId;
        public string fbAuthToken;

        [DefaultValue( false )] public bool triedToGoogleConnect;
        [DefaultValue( false )] public bool triedToConnectToGameCenter;
    }

    public class ClientSaveData
        : IClientSaveData {
        private const string userDataFilename = "user_data.json";

        private readonly EnvironmentData environmentData;
        private UserData userData;

        public ClientSaveData( EnvironmentData environmentData ) {
            this.environmentData = environmentData;
            // Loads the record at construction so it is ready before the first save.
            GetUserData();
        }

        /// <summary>
        /// Starts as an empty lambda, so Save can invoke it without a null check when nobody has
        /// subscribed.
        /// </summary>
        private UserDataSaved userDataSavedInvoker = (userId) => { };

        public event UserDataSaved onUserDataSaved {
            add { userDataSavedInvoker += value; }
            remove { userDataSavedInvoker -= value; }
        }

        public void ClearAndSaveUserData() {
            userData = new UserData();
            Save();
        }

        public void ReloadUserDataFromFile() {
            userData = null;
            GetUserData();
        }

        public UserData GetUserData() {
            if( userData == null ) {
                // For an environment named prod this reads prod_user_data.json, keeping each
                // environment's user separate; the file is created if it is missing.
                userData = SaveLoad.LoadOrCreateJson<UserData>( environmentData.EnvironmentName + "_" + userDataFilename);
            }
            return userData;
        }

        public void Save() {
            SaveLoad.SaveJsonIgnoreDefaults( environmentData.EnvironmentName + "_" + userDataFilename, userData);
            // Runs after the write; after ClearAndSaveUserData the id passed is null.
            userDataSavedInvoker(userData.userId);
        }
    }
}
