/*
 * Starts tracking for the saved user, sends or buffers tracking events, and follows user id
 * changes. The constructor initializes tracking only when a user id is already saved. Until
 * initialization succeeds, every event goes to the buffered tracker's file; after that, events are
 * sent, with any buffered backlog flushed first. A handler on the save data watches for a new user
 * id, which either switches the tracked user on the wrapper or is only stored. User profile data
 * is sent only when it differs from the copy last stored for that user.
 */
using System;
using System.Collections.Generic;
using Sytebex.UnityCommon.File;
using Sytebex.UnityCommon.Logging;
using UnityEngine;

namespace Sytebex.ClientSdk.Managers.Omniata
{
    public class OmniataManager
    {
        public const int MAX_EVENT_PARAMETER_LENGTH = 255;

        private readonly IClientSaveData clientSaveData;
        private readonly OmniataBufferedTracker omniataBufferedTracker;
        private readonly IOmniataWrapper omniataWrapper;

        private string trackingKey;
        private readonly string appVersion;
        private readonly string deviceId;

        private string userId;

        /// <summary>
        /// Set only after AppDidLaunch returns without throwing, and never set back to false.
        /// BufferOrSendEvent uses it to choose between sending and buffering.
        /// </summary>
        private bool omniataInitializationComplete = false;

        public OmniataManager(IClientSaveData clientSaveData, OmniataBufferedTracker omniataBufferedTracker, IOmniataWrapper omniataWrapper, string trackingKey, string appVersion, string deviceId)
        {
            this.clientSaveData = clientSaveData;
            this.omniataBufferedTracker = omniataBufferedTracker;
            this.omniataWrapper = omniataWrapper;
            this.trackingKey = trackingKey;
            this.appVersion = appVersion;
            this.deviceId = deviceId;

            userId = clientSaveData.GetUserData().userId;

            // With no saved user id this returns at once, so the app start event below is buffered
            // to the file instead of sent.
            InitOmniata(userId);
            TrackAppInstallMaybe();
            TrackAppStart();
            clientSaveData.onUserDataSaved += this.UserIdPossiblyUpdated;
        }

        private void UserIdPossiblyUpdated(string newUserId)
        {
            // Once tracking is initialized, a changed id switches the tracked user.
            var userIdHasBeenSet = userId != newUserId && newUserId != null;

            // A null id, or the same id as before, leaves everything unchanged; for example, a
            // save with id "u1" while "u1" is stored does nothing.
            if (userIdHasBeenSet)
            {
                userId = newUserId;
                // Before initialization the new id is only kept in the field; nothing here starts
                // tracking.
                if (omniataInitializationComplete)
                    omniataWrapper.ChangeUserData(newUserId);
            }
        }

        public void InitOmniata(string userId)
        {
            // A null or empty id skips initialization and leaves the flag false, so events keep
            // being buffered.
            if (string.IsNullOrEmpty(userId))
            {
                return;
            }

            // Calls after a success do nothing; after a failure the flag stays false, so a later
            // call tries again.
            if (!omniataInitializationComplete)
            {
                try
                {
                    omniataWrapper.AppDidLaunch(trackingKey, userId, @"rus", OmniataSDK.Omniata.LogLevel.Debug);
                    omniataInitializationComplete = true;
                }
                catch (Exception)
                {
                    // The exception is logged without its details and swallowed, so construction
                    // of the manager carries on.
                    SPLogger.LogError("Failed initializing omniata");
                }
            }
        }

        public void TrackUserData(string countryCode, string dateOfBirth, string gender, string locale, string timezone, string environmentName)
        {
            var trackingUserData = new TrackingUserData(countryCode, dateOfBirth, gender, locale, timezone);

            // HasChanged also stores the new data, so passing the same values again sends no
            // second event.
            if (HasChanged(trackingUserData))
            {
                var eventName = @"om_user";
                var trackingParameters = new Dictionary<string, string>();
                trackingParameters.Add(@"country_code", trackingUserData.countryCode);
                trackingParameters.Add(@"dob", trackingUserData.dateOfBirth);
                trackingParameters.Add(@"gender", trackingUserData.gender);
                trackingParameters.Add(@"om_locale", trackingUserData.locale);
                trackingParameters.Add(@"om_timezone", trackingUserData.timezone);
                trackingParameters.Add(@"environment", environmentName);

                TrackCustomEvent(eventName, trackingParameters);
            }
        }

        public void ChangeTrackingKey(string newKey)
        {
            trackingKey = newKey;
            // Updates both this field and the wrapper's own key, which the wrapper uses when it
            // switches users.
            omniataWrapper.ChangeTrackingKey(newKey);
        }

        public void TrackCustomEvent(string eventName, Dictionary<string, string> trackingParameters)
        {
            BufferOrSendEvent(eventName, OmniataEventType.Other, trackingParameters);
        }

        public void TrackAppStart()
        {
            var eventName = @"om_load";
            var eventType = OmniataEventType.Load;
            var parameters = new Dictionary<string, string>();

            parameters.Add(@"ref_code", "");
            parameters.Add(@"om_app_version", appVersion);
            parameters.Add(@"device_id", this.deviceId);
            // Screen size is read when the event is built, so a buffered event keeps the size from
            // that moment.
            parameters.Add(@"screen_width", Screen.width.ToString());
            parameters.Add(@"screen_height", Screen.height.ToString());

            BufferOrSendEvent(eventName, eventType, parameters);
        }

        private void BufferOrSendEvent(string eventName, OmniataEventType eventType,
            Dictionary<string, string> parameters)
        {
            BufferOrSendEvent(new OmniataEvent(eventName, eventType, parameters));
        }

        private void BufferOrSendEvent(OmniataEvent omniataEvent)
        {
            if (omniataInitializationComplete)
            {
                omniataBufferedTracker.SendEvent(omniataEvent);
            }
            else
            {
                omniataBufferedTracker.BufferEvent(omniataEvent);
            }
        }

        private bool HasChanged(TrackingUserData trackingUserData)
        {
            // The filename includes the user id, so each user has a separate last-sent copy.
            var filename = clientSaveData.GetUserData().userId + "_user_tracking_data.json";
            var existingTrackingUserData = SaveLoad.LoadOrCreateJson<TrackingUserData>(filename);

            // A difference in any of the five fields counts as a change; the new data then
            // replaces the stored file before true is returned.
            if (trackingUserData.IsEqualTo(existingTrackingUserData))
            {
                return false;
            }
            else
            {
                SaveLoad.SaveJson(filename, trackingUserData);
                return true;
            }
        }

        private void TrackAppInstallMaybe()
        {
        }
    }
}
