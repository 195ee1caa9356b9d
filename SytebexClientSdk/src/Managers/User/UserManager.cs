/*
 * Drives a user's connection to the user service as a state machine that advances on repeated
 * Update calls. Update checks, in this order, whether to connect, register or send app start, and
 * each check is gated by the wait flag of its own retry tracker. A successful app start leads to
 * registration when no user id is saved, or to connecting with the saved user type. Public methods
 * such as AnonymousConnect, SpConnect and FacebookConnect only set the state and connecting type,
 * and the next Update makes the call. Connector and registration callbacks move the state to
 * Connected or back to a waiting state and report through onConnectCompleted; a successful
 * registration writes the user data and session id.
 */
using System;
using Sytebex.UnityCommon;
using Sytebex.UnityCommon.Logging;
using Sytebex.ClientSdk.API;
using Sytebex.ClientSdk.API.DataTypes;
using Sytebex.ClientSdk.Config;
using Sytebex.ClientSdk.Connectors;
using Sytebex.ClientSdk.Managers.Facebook;
using Sytebex.ClientSdk.Retries;
using Sytebex.ClientSdk.Session;
using Sytebex.ClientSdk.Web;
using Sytebex.ClientSdk.Web.DTO.Request;
using UnityEngine;

namespace Sytebex.ClientSdk.Managers.User
{
    public class UserManager
    {
        #region events

        public delegate void UserManagerConnectCompleted(string userId, Error error);

        public event UserManagerConnectCompleted onConnectCompleted
        {
            add { connectCompleteInvoker += value; }
            remove { connectCompleteInvoker -= value; }
        }

        /// <summary>
        /// Starts as an empty delegate so InvokeConnectComplete can call it without a null check
        /// when nobody has subscribed.
        /// </summary>
        private UserManagerConnectCompleted connectCompleteInvoker = (userId, error) => { };

        #endregion

        /// <summary>
        /// These public callbacks also start as empty delegates, so they can be invoked before
        /// anyone assigns them.
        /// </summary>
        public FacebookManager.FacebookProfileInfoRetrieved onFacebookProfileInfoRetrieved = (facebookprofileinfo) => { };
        public UserServiceClient.AppStartCompleted onAppStartCompleted = (dto, error) => { };

        /// <summary>
        /// Init leads to AppStart, then to WaitingToRegister or WaitingToConnect. Connecting,
        /// RegisteringNewUser and RegisteringUserNameAndPassword are in-flight states that only
        /// callbacks leave. Update never acts in UpdateApp; only the public methods that set the
        /// state move it on.
        /// </summary>
        public enum State
        {
            Init,
            AppStart,
            UpdateApp,
            RegisteringNewUser,
            RegisteringUserNameAndPassword,
            NotConnected,
            WaitingToConnect,
            WaitingToRegister,
            Connecting,
            Connected
        }

        private readonly IClientSaveData clientSaveData;
        private readonly FacebookManager facebookManager;
        private readonly UserServiceClient userServiceClient;
        private readonly AnonymousConnector anonymousConnector;
        private readonly SpConnector spConnector;
        private readonly FacebookConnector facebookConnector;

        /// <summary>
        /// Each of the three request kinds has its own tracker, so a failing app start does not
        /// delay connecting or registering.
        /// </summary>
        private readonly RetryTracker connectRetryTracker;
        private readonly RetryTracker registerRetryTracker;
        private readonly RetryTracker appstartRetryTracker;
        private State state;
        /// <summary>
        /// The user type used when the state is WaitingToConnect; in NotConnected the saved user
        /// type is used instead.
        /// </summary>
        private UserType connectingType;

        private readonly string gameVersion;

        public UserManager(UserServiceClient userServiceClient, IClientSaveData clientSaveData, FacebookManager facebookManager, AnonymousConnector anonymousConnector, SpConnector spConnector, FacebookConnector facebookConnector, ICoroutineStarter coroutineStarter, string gameVersion)
        {
            this.clientSaveData = clientSaveData;
            this.facebookManager = facebookManager;
            this.anonymousConnector = anonymousConnector;
            this.spConnector = spConnector;
            this.facebookConnector = facebookConnector;
            this.gameVersion = gameVersion;
            this.userServiceClient = userServiceClient;

            connectRetryTracker = new RetryTracker(coroutineStarter);
            registerRetryTracker = new RetryTracker(coroutineStarter);
            appstartRetryTracker = new RetryTracker(coroutineStarter);

            state = State.Init;
            // Hooks the connector callbacks at construction; no request is made until Update is
            // called.
            RegisterEvents();
        }

        /// <summary>
        /// True if any one of the three trackers has reached its longest wait.
        /// </summary>
        public bool IsRetryTrackerAtMaxRetryInterval()
        {
            return connectRetryTracker.IsAtHighestRetryLength() ||
                   appstartRetryTracker.IsAtHighestRetryLength() || registerRetryTracker.IsAtHighestRetryLength();
        }

        public void ResetRetryTrackers()
        {
            connectRetryTracker.ResetRetryCount();
            registerRetryTracker.ResetRetryCount();
            appstartRetryTracker.ResetRetryCount();
        }

        public bool IsConnected()
        {
            return state == State.Connected;
        }

        public void ReloadUserDataFromFile()
        {
            clientSaveData.ReloadUserDataFromFile();
        }

        public State GetState()
        {
            return state;
        }

        /// <summary>
        /// The callbacks are assigned with =, which replaces any handler set earlier on these
        /// connectors and the Facebook manager, so they report only to this manager.
        /// </summary>
        private void RegisterEvents()
        {
            anonymousConnector.onConnectCompleted = OnConnect;
            spConnector.onConnectCompleted = OnConnect;
            facebookConnector.onConnectCompleted = OnConnect;
            facebookManager.onFacebookProfileInfoRetrieved = FacebookProfileInfoRetrieved;
            facebookManager.onFacebookAuthenticationCancelled = FacebookAuthenticationCancelled;
        }

        /// <summary>
        /// A cancelled Facebook login falls back to an anonymous connection on the next Update.
        /// </summary>
        private void FacebookAuthenticationCancelled()
        {
            AnonymousConnect();
        }

        #region getters

        /// <summary>
        /// Each getter reads the current save data, so it reflects changes made by registration or
        /// connect calls.
        /// </summary>
        public string GetUserId()
        {
            return clientSaveData.GetUserData().userId;
        }

        public string GetUsername()
        {
            return clientSaveData.GetUserData().pgUsername;
        }

        public string GetClientSecret()
        {
            return clientSaveData.GetUserData().clientSecret;
        }

        public UserType GetUserType()
        {
            return clientSaveData.GetUserData().userType;
        }

        #endregion

        #region updates

        /// <summary>
        /// At most one branch runs per call, and the hashes are passed through to whichever request
        /// is made.
        /// </summary>
        public void Update(string universeHash, string gameConfigHash)
        {
            if (IsInStateThatShouldConnect())
            {
                ConnectByUserType(universeHash, gameConfigHash);
            }
            else if (IsInStateThatShouldRegisterUser())
            {
                DoRegisterUser(universeHash, gameConfigHash);
            }
            else if (IsInStateThatShouldDoAppStart())
            {
                AppStart(universeHash, gameConfigHash);
            }
        }

        private void ConnectByUserType(string universeHash, string gameConfigHash)
        {
            // connectingType holds the type from the last connect request, for example PG after
            // SpConnect.
            var connectToType = connectingType;

            // From NotConnected, which follows Logout or a failed password registration, the type
            // saved with the user data decides instead of the last requested type.
            if (state == State.NotConnected)
            {
                connectToType = GetUserType();
            }

            switch (connectToType)
            {
                case UserType.Anonymous:
                    state = State.Connecting;
                    anonymousConnector.Connect(universeHash, gameConfigHash);
                    break;
                case UserType.PG:
                    state = State.Connecting;
                    spConnector.Connect(universeHash, gameConfigHash);
                    break;
                // Without a Facebook login the state stays WaitingToConnect, so each Update checks
                // again until login completes or is cancelled.
                case UserType.Facebook:
                    if (facebookManager.IsLoggedIn())
                    {
                        state = State.Connecting;
                        facebookConnector.Connect();
                    }
                    break;
                default:
                    // Any other user type value makes Update throw.
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        #region connect user

        public void AnonymousConnect()
        {
            connectingType = UserType.Anonymous;
            // The retry count is reset so earlier failures don't carry over into this connection
            // attempt.
            connectRetryTracker.ResetRetryCount();
            state = State.WaitingToConnect;
        }

        public void SpConnect(string username, string password)
        {
            // The credentials are written into the in-memory user data, but this method does not
            // save them.
            clientSaveData.GetUserData().pgUsername = username;
            clientSaveData.GetUserData().pgPassword = password;
            connectingType = UserType.PG;
            connectRetryTracker.ResetRetryCount();
            state = State.WaitingToConnect;
        }

        public void FacebookConnect()
        {
            connectingType = UserType.Facebook;
            state = State.WaitingToConnect;
            connectRetryTracker.ResetRetryCount();
            // Authentication starts right away; Connect happens in a later Update, once IsLoggedIn
            // returns true.
            facebookManager.Authenticate();
        }

        /// <summary>
        /// Shared by all three connectors, so any connection type ends up here.
        /// </summary>
        private void OnConnect(string userId, Error error)
        {
            if (error == null)
            {
                connectRetryTracker.ResetRetryCount();
                state = State.Connected;
                InvokeConnectComplete(userId, null);
            }
            else
            {
                // On failure the state goes back to WaitingToConnect, and the tracker's wait flag
                // keeps Update from trying again until it clears.
                connectRetryTracker.TriggerWaitForRetry();
                state = State.WaitingToConnect;
                InvokeConnectComplete(null, error);
            }
        }

        /// <summary>
        /// Clearing the session id and waiting to connect makes the next Update connect again with
        /// the current connecting type.
        /// </summary>
        public void TriggerReconnect()
        {
            SessionHandler.SessionId = null;
            state = State.WaitingToConnect;
        }

        #endregion

        /// <summary>
        /// The order matters: Logout sets NotConnected first, and once the saved user id is empty,
        /// the next Update takes the registration branch.
        /// </summary>
        public void LogoutAndClearUserData()
        {
            Logout();
            clientSaveData.ClearAndSaveUserData();
        }

        public void Logout()
        {
            state = State.NotConnected;
            SessionHandler.SessionId = null;
            facebookManager.Logout();
        }

        /// <summary>
        /// Unlike Logout, this sets Init, so the next Update sends app start again.
        /// </summary>
        public void ReInit()
        {
            state = State.Init;
            SessionHandler.SessionId = null;
            facebookManager.Logout();
        }

        /// <summary>
        /// Called only after a successful app start whose status is ok.
        /// </summary>
        private void RegisterIfNewUser()
        {
            if (!UserIdIsSet())
            {
                state = State.WaitingToRegister;
            }
            else
            {
                state = State.WaitingToConnect;
                connectingType = clientSaveData.GetUserData().userType;
            }
        }

        public void AppStart(string universeHash, string gameConfigHash)
        {
            // The state moves to AppStart before the request, so calls made while it is pending do
            // nothing.
            if (state == State.Init)
            {
                state = State.AppStart;

                userServiceClient.AppStart(DeviceData.appId, DeviceData.apiVersion,
                    DeviceData.GetOs(), DeviceData.GetModel(), DeviceData.GetDeviceName(),
                    DeviceData.GetLocale(), clientSaveData.GetUserData().userId, gameVersion, universeHash,
                    gameConfigHash, DeviceData.GetDeviceId(), (dto, error) =>
                    {
                        if (error == null)
                        {
                            appstartRetryTracker.ResetRetryCount();

                            // Any other status leaves the state at AppStart.
                            if (dto.status == @"ok")
                            {
                                RegisterIfNewUser();
                            }
                            else if (dto.status == @"force_client_update")
                            {
                                // In UpdateApp no Update branch acts, so automatic progress stops
                                // here.
                                state = State.UpdateApp;
                            }
                        }
                        else
                        {
                            // On error the state goes back to Init, so Update sends app start
                            // again once the tracker's wait clears.
                            state = State.Init;
                            appstartRetryTracker.TriggerWaitForRetry();
                        }

                        // Listeners get every response, errors included, after the state has been
                        // updated.
                        onAppStartCompleted(dto, error);
                    });
            }
        }

        /// <summary>
        /// Only sets the state; the registration request is sent on the next Update that has no
        /// retry wait pending.
        /// </summary>
        public void RegisterNewAnonymousUser()
        {
            registerRetryTracker.ResetRetryCount();
            state = State.WaitingToRegister;
        }

        private void DoRegisterUser(string universeHash, string gameConfigHash)
        {
            // Set before the request so Update does not start a second registration while this one
            // is pending.
            state = State.RegisteringNewUser;
            // A new secret is generated on each attempt and stored only once the server accepts
            // the registration.
            var clientSecret = ClientSecretGenerator.GenerateClientSecret();

            userServiceClient.RegisterNewUser(clientSecret, DeviceData.GetDeviceDataInfoForTracking(gameVersion),
                universeHash, gameConfigHash, (dto, error) =>
                {
                    if (error == null)
                    {
                        registerRetryTracker.ResetRetryCount();
                        SessionHandler.SessionId = dto.userData.sessionId;
                        clientSaveData.GetUserData().clientSecret = clientSecret;
                        clientSaveData.GetUserData().userId = dto.userData.userId;
                        // A fresh registration is always anonymous, so any earlier username is
                        // cleared before saving.
                        clientSaveData.GetUserData().userType = UserType.Anonymous;
                        clientSaveData.GetUserData().pgUsername = null;
                        clientSaveData.Save();
                        state = State.Connected;
                        InvokeConnectComplete(dto.userData.userId, null);
                    }
                    else
                    {
                        registerRetryTracker.TriggerWaitForRetry();
                        state = State.WaitingToRegister;
                        InvokeConnectComplete(null, error);
                    }
                });
        }

        public void SpRegisterUser(string username, string newPassword, string universeHash, string gameConfigHash)
        {
            // Works only from Connected or NotConnected; in any other state the call is ignored
            // and no callback fires.
            if (state == State.Connected || state == State.NotConnected)
            {
                state = State.RegisteringUserNameAndPassword;
                // The request carries the saved user id and client secret along with the new
                // username and password.
                userServiceClient.SpRegisterUser(clientSaveData.GetUserData().userId, username,
                    clientSaveData.GetUserData().clientSecret, newPassword,
                    DeviceData.GetDeviceDataInfoForTracking(gameVersion), universeHash, gameConfigHash,
                    (dto, error) =>
                    {
                        if (error == null)
                        {
                            clientSaveData.GetUserData().pgPassword = newPassword;
                            clientSaveData.GetUserData().pgUsername = username;
                            clientSaveData.GetUserData().userType = UserType.PG;
                            // The user id returned by the server replaces the saved one.
                            clientSaveData.GetUserData().userId = dto.userData.userId;
                            SessionHandler.SessionId = dto.userData.sessionId;
                            clientSaveData.Save();
                            state = State.Connected;
                            InvokeConnectComplete(dto.userData.userId, null);
                        }
                        else
                        {
                            // Failure leaves the state at NotConnected without touching a retry
                            // tracker; if a user id is saved, the next Update reconnects with the
                            // saved user type.
                            state = State.NotConnected;
                            InvokeConnectComplete(null, error);
                        }
                    });
            }
        }


        private void InvokeConnectComplete(string serverUserId, Error error)
        {
            connectCompleteInvoker(serverUserId, error);
        }

        public void Debug_TestTimeout()
        {
            userServiceClient.TestTimeout();
        }

        private void FacebookProfileInfoRetrieved(FacebookProfileInfo facebookprofileinfo)
        {
            onFacebookProfileInfoRetrieved(facebookprofileinfo);
        }

        public Texture2D GetProfilePicture()
        {
            return facebookManager.UserProfilePicture;
        }

        private bool UserIdIsSet()
        {
            return !string.IsNullOrEmpty(clientSaveData.GetUserData().userId);
        }

        private bool IsInStateThatShouldConnect()
        {
            // NotConnected with a saved id leads to a connection; without an id, the registration
            // check below applies instead.
            return (state == State.WaitingToConnect || state == State.NotConnected) && UserIdIsSet() &&
                   !connectRetryTracker.WaitForRetry;
        }

        private bool IsInStateThatShouldRegisterUser()
        {
            // Example: after Logout with cleared user data, the state is NotConnected and the id
            // is empty, so registration is chosen.
            return (state == State.WaitingToRegister || (state == State.NotConnected && !UserIdIsSet())) &&
                   !registerRetryTracker.WaitForRetry;
        }

        private bool IsInStateThatShouldDoAppStart()
        {
            // App start runs only from Init, and only while the app start tracker is not waiting.
            return state == State.Init && !appstartRetryTracker.WaitForRetry;
        }

        public void Debug_UploadStringToLogService(string logText, LogMetadata logMetadata, WebCallback onLogUploadCompleted)
        {
            // The metadata header sits on its own line, followed by the log text.
            var stringBuilder = new System.Text.StringBuilder(logMetadata.ToLogHeaderFormat());
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(logText);

            userServiceClient.UploadLogToServer(stringBuilder.ToString(), clientSaveData.GetUserData().userId, (error) => {
                if (error == null)
                {
                    SPLogger.LogDebug("Logs uploaded to server");
                }
                else
                {
                    SPLogger.LogWarning("Logs failed to upload to server");
                }
                // The caller's callback runs after the result is logged, with the same error
                // value.
                onLogUploadCompleted(error);
            });
        }
    }
}
