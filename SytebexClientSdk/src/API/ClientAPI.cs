/*
 * Facade that builds the SDK's web clients, connectors, managers and tracking in its constructor,
 * then forwards game calls to them. Login and app start go through the user manager, and its
 * completion callbacks come back here. A successful app start triggers game config and universe
 * downloads and a server time update. A successful connect starts tracking and a game-state sync.
 * Batch errors from the game event manager are checked for invalid-session and missing-universe
 * codes before being re-raised. Warnings and the missing-universe flag sit in fields that callers
 * poll and clear.
 */
using System.Collections.Generic;
using Sytebex.ClientSdk.Web;
using Sytebex.ClientSdk.Web.DTO.Response;
using Sytebex.ClientSdk.API.DataTypes;
using Sytebex.ClientSdk.Connectors;
using Sytebex.ClientSdk.Config;
using Sytebex.ClientSdk.Timing;
using Sytebex.ClientSdk.Managers;
using Sytebex.ClientSdk.Managers.Facebook;
using Sytebex.ClientSdk.Managers.GameEvent;
using Sytebex.ClientSdk.Managers.User;
using Sytebex.ClientSdk.Managers.Omniata;
using Sytebex.ClientSdk.Managers.Universe;
using UnityEngine;
using Sytebex.ClientSdk.API.BatchResponse;
using Sytebex.Core.Extensions;
using Sytebex.Core.Utils;
using Sytebex.source.ClientSdk.Config;
using Sytebex.UnityCommon;
using Sytebex.ClientSdk.Managers.Game;
using Sytebex.UnityCommon.Logging;
using Sytebex.ClientSdk.Managers.GameConfig;

namespace Sytebex.ClientSdk.API
{
	public class ClientAPI : IClientAPI
    {
        /// <summary>
        /// Kept so Debug_ChangeEnvironment can reset progression; the constructor also hands it to
        /// the queue processer and the Facebook connector.
        /// </summary>
        private readonly IGameStateSynchronizer gameStateSynchronizer;
        private readonly UserManager userManager;
        private readonly GameDataDownloader gameDataDownloader;
        private readonly GameEventManager gameEventManager;
        private readonly OmniataManager omniataManager;
        private readonly LoginUser loginUser;
        private readonly EnvironmentData environmentData;
        /// <summary>
        /// The built-in universe hash from the constructor; UniverseIsUpdated compares the version
        /// manager's latest version against it.
        /// </summary>
        private readonly string               universeHash;
        /// <summary>
        /// Changed only by SetGameConfigHash. AppStart, Update and PgRegisterUser read the current
        /// value, while the queue processer received the constructor argument.
        /// </summary>
        private string               gameConfigHash;
        private readonly GameEventQueueProcesser gameEventQueueProcesser;
        private readonly AppFocusTimer appFocusTimer;
        private readonly UniverseVersionManager universeVersionManager;

	    private readonly GameServiceClient gameServiceClient;

		public event EventCallback<AppStartResponseDto> onAppStartCompleted
		{
			add { appStartCompletedInvoker += value; }
			remove { appStartCompletedInvoker -= value; }
		}

		/// <summary>
		/// Starts as a no-op lambda, so Invoke never runs on a null delegate when nobody has
		/// subscribed; every invoker field in this class follows the same pattern.
		/// </summary>
		private EventCallback<AppStartResponseDto> appStartCompletedInvoker = (dto, error) => { };

		public event ConnectCompleted onConnectCompleted
		{
			add { connectCompletedInvoker += value; }
			remove { connectCompletedInvoker -= value; }
		}

		private ConnectCompleted connectCompletedInvoker = (error) => { };

		public event System.Action<string, string, bool> onSyncWarningReceived
		{
			add { syncWarningReceivedInvoker += value; }
			remove { syncWarningReceivedInvoker -= value; }
		}

		private System.Action<string, string, bool> syncWarningReceivedInvoker = (eventId, errorMessage, skipLogUpload) => { };

		private readonly IClientSaveData clientSaveData;
		/// <summary>
		/// Latest warning text from the event manager, held until SyncWarningReceived reads and
		/// clears it.
		/// </summary>
		private string syncWarningMessage;
		/// <summary>
		/// Set by CheckForMissingUniverseVersionError and cleared only by
		/// UniverseMissingError(false).
		/// </summary>
		private bool universeMissingError;
		/// <summary>
		/// Field initializers run before the constructor body, so InstallId is already available
		/// when the queue processer is built.
		/// </summary>
		private readonly InstallIdManager installIdManager = new InstallIdManager();

		/// <summary>
		/// Construction order matters. One WebSender is shared by the user and game service
		/// clients. The queue processer must exist before the event manager that wraps it.
		/// RegisterEvents runs last, once every manager it hooks into exists.
		/// </summary>
		public ClientAPI(ICoroutineStarter coroutineStarter, IGameStateSynchronizer gameStateSynchronizer, IBatchResponseProcesser batchResponseProcesser, EnvironmentData environmentData,
			IServiceEndpointData serviceEndpointData, PlayerEventSender playerEventSender, IClientSaveData clientSaveData, string facebookAppId, string gameVersion,
			string builtInUniverseHash, string gameConfigHash, string trackingKey, GameConfigVersionManager gameConfigVersionManager)
		{
            this.gameStateSynchronizer = gameStateSynchronizer;
			this.clientSaveData = clientSaveData;
		    this.environmentData = environmentData;
		    this.universeHash    = builtInUniverseHash;
		    this.gameConfigHash = gameConfigHash;
            universeVersionManager = new UniverseVersionManager(builtInUniverseHash, environmentData.EnvironmentName);
		    loginUser = new LoginUser();

		    TextureDownloader textureDownloader = new TextureDownloader(coroutineStarter);
            WebSender webSender = new WebSender(coroutineStarter);

		    // Seeded with the current client time so the first focus change has a reference point.
		    appFocusTimer = new AppFocusTimer(TimeManager.CurrentClientTimeUtc());

		    var userServiceClient = new UserServiceClient(webSender, serviceEndpointData, playerEventSender);

			gameServiceClient = new GameServiceClient(webSender, serviceEndpointData, playerEventSender);

		    gameEventQueueProcesser = new GameEventQueueProcesser(gameServiceClient, batchResponseProcesser, gameStateSynchronizer,
			    coroutineStarter, clientSaveData, installIdManager.InstallId, builtInUniverseHash, gameConfigHash);

		    FacebookManager    facebookManager = new FacebookManager(clientSaveData, textureDownloader, facebookAppId);
            AnonymousConnector anonymousConnector = new AnonymousConnector(userServiceClient, clientSaveData, gameVersion);
            SpConnector           spConnector    = new SpConnector(userServiceClient, clientSaveData, gameVersion);
            FacebookConnector  facebookConnector = new FacebookConnector(userServiceClient, clientSaveData, gameStateSynchronizer);

		    IOmniataWrapper omniataWrapper = new OmniataWrapper(trackingKey);
		    OmniataBufferedTracker omniataTracker = new OmniataBufferedTracker(omniataWrapper);
		    omniataManager = new OmniataManager(clientSaveData, omniataTracker, omniataWrapper, trackingKey, gameVersion, DeviceData.GetDeviceId());

            userManager          = new UserManager(userServiceClient, clientSaveData, facebookManager, anonymousConnector, spConnector, facebookConnector,
                                                coroutineStarter, gameVersion);
            gameDataDownloader = new GameDataDownloader(gameServiceClient, universeVersionManager, gameConfigVersionManager);
		    gameEventManager   = new GameEventManager(gameEventQueueProcesser, gameServiceClient);

            RegisterEvents();
        }

        /// <summary>
        /// onAppStartCompleted and onFacebookProfileInfoRetrieved are assigned, which replaces any
        /// earlier handler. The other four hooks are added with +=.
        /// </summary>
        private void RegisterEvents()
        {
	        userManager.onConnectCompleted               += OnConnectCompleted;
	        userManager.onAppStartCompleted               = OnAppStartComplete;
            userManager.onFacebookProfileInfoRetrieved   = OnFacebookProfileInfoRetrieved;
            gameEventManager.onGameEventBatchError       += OnGameEventBatchError;
			gameEventManager.onGameEventWarning          += OnGameEventWarning;
			gameEventManager.onFullSyncError             += OnFullSyncError;
        }

        /// <summary>
        /// Stores the message for later polling through SyncWarningReceived and also raises it to
        /// subscribers right away.
        /// </summary>
        private void OnGameEventWarning(string eventId, string errorMessage, bool skipLogUpload)
        {
            syncWarningMessage      = errorMessage;
            syncWarningReceivedInvoker.Invoke(eventId, errorMessage, skipLogUpload);
        }

        /// <summary>
        /// Read-once. For example, after a warning "x" the first call returns "x" and clears it,
        /// and a second call returns empty until another warning arrives.
        /// </summary>
        public string SyncWarningReceived()
        {
            if (!string.IsNullOrEmpty(syncWarningMessage)) {
                string res = syncWarningMessage;
                syncWarningMessage = string.Empty;
                return res;
            }

            return string.Empty;
        }

        /// <summary>
        /// With peek true the flag stays set. With peek false a true result also consumes the flag,
        /// so the next call returns false.
        /// </summary>
        public bool UniverseMissingError(bool peek)
        {
            if(universeMissingError)
            {
                if (!peek)
                {
                    universeMissingError = false;
                }
                
                return true;
            }
            return false;
        }

        public bool IsMyMessageSent(long queueLappNummer)
        {
            return gameEventManager.IsMyMessageSent(queueLappNummer);
        }

        public void Debug_SetProcessGameEvents(bool processGameEvents)
        {
            gameEventManager.SetProcessGameEvents(processGameEvents);
        }

        public bool Debug_ToggleFailToReadResponseOfNextBatch()
        {
            return gameEventManager.Debug_ToggleFailToReadResponseOfNextBatch();
        }

        /// <summary>
        /// Reports down when either the event manager's or the user manager's retry tracker has
        /// reached its maximum interval.
        /// </summary>
        public bool IsServerDown()
        {
            return gameEventManager.IsRetryTrackerAtMaxRetryInterval() || userManager.IsRetryTrackerAtMaxRetryInterval();
        }

        private void OnFacebookProfileInfoRetrieved(FacebookProfileInfo facebookProfileInfo)
        {
            // The first two arguments are fixed string literals; only gender, locale and timezone
            // come from the profile.
            omniataManager.TrackUserData("SE_HARDCODED", "1980_HARDCODED", facebookProfileInfo.gender, facebookProfileInfo.locale, facebookProfileInfo.timezone, environmentData.EnvironmentName);
        }

        public void AppStart()
        {
			userManager.AppStart(universeHash, gameConfigHash);
		}

		/// <summary>
		/// The success path runs in this order: start config and universe downloads, notify
		/// subscribers, raise a forced log upload if requested, then set server time. Subscribers
		/// therefore run before the server time is updated. On error, subscribers get a null DTO.
		/// </summary>
		private void OnAppStartComplete(AppStartResponseDto appStartResponseDto, Error error)
		{
			if (error == null)
			{
                gameDataDownloader.DownloadGameConfig(appStartResponseDto.latestClientGameConfigVersion);
                gameDataDownloader.DownloadUniverse(appStartResponseDto.latestUniverseVersion);

				appStartCompletedInvoker.Invoke(appStartResponseDto);

                if (appStartResponseDto.uploadLogs) {
                    forceLogUploadReceivedInvoker.Invoke();
                }

				// Pairs the server's Unix-millisecond time with the local UTC moment it is
				// applied.
				TimeManager.SetServerTime(appStartResponseDto.serverTime.ToDateTimeUtcFromUnixMs().Value, System.DateTime.UtcNow);
            } else {
				appStartCompletedInvoker.Invoke(null, error);
            }
			
		}

	    /// <summary>
	    /// Returns the event manager's long result unchanged.
	    /// </summary>
	    public long SendGameEvent(GameEvent gameEvent, bool onlineEvent)
	    {
		    return gameEventManager.GameEvent(gameEvent, onlineEvent);
		}

		public event System.Action<Error> onGameEventError
		{
			add { onGameEventErrorInvoker += value; }
			remove { onGameEventErrorInvoker -= value; }
		}
		private System.Action<Error> onGameEventErrorInvoker = ((e) => { });

		public event System.Action onForceLogUploadReceived
		{
			add { forceLogUploadReceivedInvoker += value; }
			remove { forceLogUploadReceivedInvoker -= value; }
		}
		private System.Action forceLogUploadReceivedInvoker = (() => { });

		/// <summary>
		/// Order: an invalid session triggers a reconnect, a missing universe version sets the
		/// flag, and then subscribers receive the same error.
		/// </summary>
		private void OnGameEventBatchError(Error error)
		{
			CheckForInvalidSessionError(error);
			CheckForMissingUniverseVersionError(error);
			onGameEventErrorInvoker.Invoke(error);
		}

		private void CheckForMissingUniverseVersionError(Error error)
		{
			if (error != null)
			{
				if (error.ErrorCode == ErrorCodes.missing_universe_version)
				{
					universeMissingError = true;
				}
			}
		}

		private void OnFullSyncError(Error error)
		{
			CheckForInvalidSessionError(error);
		}

		/// <summary>
		/// Null errors and any other code are ignored; only invalid_session makes the user manager
		/// reconnect.
		/// </summary>
		internal void CheckForInvalidSessionError(Error error)
		{
			if (error != null)
			{
				if (error.ErrorCode == ErrorCodes.invalid_session)
				{
					userManager.TriggerReconnect();
				}
			}
		}

		public void Update()
		{
			userManager.Update(universeHash, gameConfigHash);
		}

		public string Debug_GetClientSecret()
		{
            return userManager.GetClientSecret();
		}

		public Texture2D GetProfilePicture()
		{
            return userManager.GetProfilePicture();
		}

		public bool IsConnected()
		{
            return userManager.IsConnected();
        }

	    /// <summary>
	    /// An active send wins: while sending, the status is Synchronizing even if the previous
	    /// send failed.
	    /// </summary>
	    public SyncStatus GetSyncStatus()
	    {
		    if (gameEventQueueProcesser.IsSending())
			    return SyncStatus.Synchronizing;
		    else return gameEventQueueProcesser.FailedLastSend() ? SyncStatus.Error : SyncStatus.Ok;
	    }

        public void TrackCustomEvent(string eventName, Dictionary<string, string> trackingParameters)
        {
            omniataManager.TrackCustomEvent(eventName, trackingParameters);
        }

        /// <summary>
        /// Losing focus only logs and records the time. Regaining focus always resets both
        /// managers' retry trackers. App start tracking and user manager re-initialisation happen
        /// only when the focus timer judges this a new gaming session.
        /// </summary>
        public void OnApplicationFocus(bool hasFocus)
        {
            if (!hasFocus)
            {
                //Lost focus
                if (!Application.isEditor)
                    SPLogger.LogDebug("Minimizing app.");
                appFocusTimer.RegisterFocusLost(TimeManager.CurrentClientTimeUtc());
                return;
            }

            //Got focus
            ResetAllRetryTrackers();

            if (!Application.isEditor)
                SPLogger.LogDebug("Maximizing app.");

            if (appFocusTimer.IsNewGamingSession(TimeManager.CurrentClientTimeUtc()))
            {
                SPLogger.LogDebug("Is new gaming session. Reconnecting.");
                omniataManager.TrackAppStart();
                userManager.ReInit();
            }
        }

        private void ResetAllRetryTrackers()
        {
            userManager.ResetRetryTrackers();
            gameEventManager.ResetRetryTimer();
        }

        /// <summary>
        /// Does nothing while the user manager reports no connection.
        /// </summary>
        public void SyncGameStateFromServer()
        {
            if (userManager.IsConnected())
                gameEventManager.SyncGameState();

        }
        
		/// <summary>
		/// Refills and returns the same LoginUser instance on every call, so an earlier returned
		/// reference sees the new values.
		/// </summary>
		public LoginUser GetLoginUser()
		{
			loginUser.userId = userManager.GetUserId();
			loginUser.pgUsername = userManager.GetUsername();
			loginUser.userType = userManager.GetUserType();
			loginUser.googleUsername = clientSaveData.GetUserData().googleUsername;
			loginUser.googleUserId = clientSaveData.GetUserData().googleUserId;
			loginUser.gameCenterUsername = clientSaveData.GetUserData().gameCenterUsername;
			loginUser.gameCenterUserId = clientSaveData.GetUserData().gameCenterUserId;
			return loginUser;
		}

		/// <summary>
		/// On success, tracking is initialised with the user id and a game-state sync starts before
		/// subscribers are told. On error, only subscribers are notified.
		/// </summary>
		private void OnConnectCompleted(string userId, Error error)
		{
			if (error == null)
			{
                omniataManager.InitOmniata(userId);

                gameEventManager.SyncGameState();
            }
            connectCompletedInvoker.Invoke(error);
		}

		/// <summary>
		/// True when the server's latest universe differs from the built-in one, for example
		/// built-in "a" and latest "b".
		/// </summary>
		public bool UniverseIsUpdated()
		{
			return universeVersionManager.GetLatestVersion() != universeHash;
		}

		public void Debug_AnonymousConnect()
		{
			SPLogger.LogDebug("ClientAPI::Debug_AnonymousConnect invoked.");
			userManager.AnonymousConnect();
		}

		public void PgConnect(string username, string password)
		{
			SPLogger.LogDebug("ClientAPI::PgConnect invoked.");
			userManager.SpConnect(username, password);
		}

		public void FacebookConnect()
		{
			SPLogger.LogDebug("ClientAPI::FacebookConnect invoked.");
			userManager.FacebookConnect();
		}

		public void PgRegisterUser(string username, string pgPassword)
		{
			SPLogger.LogDebug("ClientAPI::PgRegisterUser invoked.");
			userManager.SpRegisterUser(username, pgPassword, universeHash, gameConfigHash);
		}

		public int GetGameEventQueueSize()
		{
			return gameEventManager.GetGameEventQueueSize();
		}

		public void Debug_RegisterNewUser()
		{
			SPLogger.LogDebug("ClientAPI::Debug_RegisterNewUser invoked.");
			userManager.RegisterNewAnonymousUser();
		}

	    public void Debug_UploadStringToLogService(string logText, Web.DTO.Request.LogMetadata logMetadata, LogUploadCompleted onLogUploadCompleted)
	    {
		    // Adapts the caller's LogUploadCompleted to the callback shape the user manager
		    // expects.
		    userManager.Debug_UploadStringToLogService(logText, logMetadata, (error) => {
				onLogUploadCompleted(error);
			});
		}
		
		public string GetUniverseHash()
		{
			return universeHash;
		}

	    public string GetGameConfigHash()
	    {
		    return gameConfigHash;
	    }

	    public void SetGameConfigHash(string gameConfigHash)
	    {
		    this.gameConfigHash = gameConfigHash;
	    }

		/// <summary>
		/// Clears the user data first, then the queued messages and user id held by the queue
		/// processer.
		/// </summary>
		public void Debug_LogOut()
		{
			SPLogger.LogDebug("ClientAPI::Debug_LogOut invoked.");
			userManager.LogoutAndClearUserData();
			gameEventQueueProcesser.Debug_ClearMessages();
			gameEventQueueProcesser.Debug_ClearUserId();
		}

		public void Debug_TestTimeout()
		{
			userManager.Debug_TestTimeout();
		}

		/// <summary>
		/// Progression is reset and the user logged out before the environment switches; user data
		/// and the tracking key are then reloaded for the new environment.
		/// </summary>
		public void Debug_ChangeEnvironment(string environment, string environmentUrl, string trackingKey)
		{
			SPLogger.LogDebug("ClientAPI::Debug_ChangeEnvironment invoked. New env: " + environment);
			gameStateSynchronizer.ResetProgression();
			userManager.Logout();
			environmentData.ChangeEnvironment(environment, environmentUrl);

			userManager.ReloadUserDataFromFile();
			omniataManager.ChangeTrackingKey(trackingKey);
        }

		public void ResetGameEventRetryTimer()
		{
			gameEventManager.ResetRetryTimer();
		}

		public string GetClientSdkVersion()
		{
			return DeviceData.clientSdkVersion;
		}

		/// <summary>
		/// Logs the queue size before clearing, and resets retry trackers along with the messages.
		/// </summary>
		public void Debug_ClearGameEventQueue()
		{
			SPLogger.LogDebug("CLEARING GAME EVENT MESSAGES. NUMBER OF MESSAGES: " + gameEventManager.GetGameEventQueueSize());
			ResetAllRetryTrackers();
			gameEventManager.Debug_ClearMessages();
		}

		public UserManager.State Debug_GetUserManagerState()
		{
			return userManager.GetState();
		}

		/// <summary>
		/// Same check GetSyncStatus uses for its Error state.
		/// </summary>
		public bool WasLastGameEventError()
		{
			return gameEventQueueProcesser.FailedLastSend();
		}
	}
}
