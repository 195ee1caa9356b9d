/*
 * Public surface of the SDK plus the callback delegates and enums it exposes. ClientAPI implements
 * it, mostly by forwarding to its managers. Results come back through the events or through poll
 * methods.
 */
using Sytebex.ClientSdk.Web.DTO.Response;
using System.Collections.Generic;
using Sytebex.ClientSdk.API.DataTypes;
using Sytebex.ClientSdk.API.BatchResponse;
using Sytebex.ClientSdk.Managers.User;
using Sytebex.ClientSdk.Web;
using Sytebex.ClientSdk.Web.DTO.Request;
using UnityEngine;

namespace Sytebex.ClientSdk.API
{
	/// <summary>
	/// Completion shape with the app start response and an error, mirroring how OnAppStartComplete
	/// receives them.
	/// </summary>
	public delegate void AppStartCompleted(AppStartResponseDto appStartResponseDto, Error error);

	/// <summary>
	/// Carries the server's response data as a raw string; GameEvent.callback uses this type.
	/// </summary>
	public delegate void EventCallbackRaw(string gameEventResponseData, Error error = null);

	public delegate void EventCallback(Error error = null);

	/// <summary>
	/// T must be a class so the DTO can be null on failure, as OnAppStartComplete passes on error.
	/// </summary>
	public delegate void EventCallback<T>(T gameEventResponseDto, Error error = null) where T : class;

    /// <summary>
    /// Reports only the error, unlike the connector-level ConnectCompleted, which also carries the
    /// user id.
    /// </summary>
    public delegate void ConnectCompleted(Error error = null);

	public delegate void GameEventBatchCallback(string gameEventData, string userId, Error error);

	public delegate void LogUploadCompleted(Error error);

	public interface IClientAPI
    {
        event EventCallback<AppStartResponseDto> onAppStartCompleted;
        event ConnectCompleted onConnectCompleted;
		event System.Action<string, string, bool> onSyncWarningReceived;
		event System.Action onForceLogUploadReceived;
		event System.Action<Error> onGameEventError;

        /* --- General SDK methods --- */
        void AppStart();
        long SendGameEvent(GameEvent gameEvent, bool onlineEvent);
        /// <summary>
        /// Takes a long, the same type SendGameEvent returns.
        /// </summary>
        bool IsMyMessageSent(long queueLappNummer);
        void OnApplicationFocus(bool hasFocus);
		void Update();

        /* --- Login related methods --- */
        void PgRegisterUser(string username, string pgPassword);
        void PgConnect(string username, string password);
        void FacebookConnect();
        void SyncGameStateFromServer();
		LoginUser GetLoginUser();

        /* --- Facebook related methods --- */
        Texture2D GetProfilePicture();
        bool IsConnected();
        bool IsServerDown();

	    SyncStatus GetSyncStatus();

	    /* --- Tracking related methods --- */
		void TrackCustomEvent(string eventName, Dictionary<string, string> trackingParameters);

        /* --- Debug methods --- */
		void Debug_RegisterNewUser();
		void Debug_AnonymousConnect();
		void Debug_LogOut();
		void Debug_ChangeEnvironment(string environment, string environmentUrl, string trackingKey);
		string Debug_GetClientSecret();
		UserManager.State Debug_GetUserManagerState();
		int GetGameEventQueueSize();
        void Debug_TestTimeout();
		string GetClientSdkVersion();

		bool UniverseIsUpdated();
	    void Debug_UploadStringToLogService(string logText, LogMetadata logMetadata, LogUploadCompleted onLogUploadCompleted);

	    string GetUniverseHash();
		string GetGameConfigHash();
		string SyncWarningReceived();
	    /// <summary>
	    /// Pass true to check the missing-universe flag without clearing it.
	    /// </summary>
	    bool UniverseMissingError(bool peek);
	    void ResetGameEventRetryTimer();
	    bool WasLastGameEventError();
	    void Debug_SetProcessGameEvents(bool processGameEvents);
	    void Debug_ClearGameEventQueue();
        bool Debug_ToggleFailToReadResponseOfNextBatch();
	}

	/// <summary>
	/// Derived by GetSyncStatus from the queue processer's sending and last-send-failed states.
	/// </summary>
	public enum SyncStatus { Synchronizing, Ok, Error }

	/// <summary>
	/// Login kind returned in LoginUser.userType.
	/// </summary>
	public enum UserType { Anonymous, PG, Facebook }
}
