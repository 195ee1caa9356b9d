/*
 * Thin adapter that forwards calls to the Omniata SDK singleton, implementing the IOmniataWrapper
 * interface that the manager and tracker depend on.
 */
using System.Collections.Generic;
using OmniataSDK;

namespace Sytebex.ClientSdk.Managers.Omniata
{
    public class OmniataWrapper : IOmniataWrapper
    {
        /// <summary>
        /// Used only by ChangeUserData, because AppDidLaunch takes its key as an argument;
        /// ChangeTrackingKey keeps this copy in step.
        /// </summary>
        private string trackingKey;

        public OmniataWrapper(string trackingKey)
        {
            this.trackingKey = trackingKey;
        }

        public void ChangeTrackingKey(string newKey)
        {
            trackingKey = newKey;
        }

        public void AppDidLaunch(string API_KEY, string UID, string ORG, OmniataSDK.Omniata.LogLevel LOGLEVEL)
        {
            OmniataSDK.Omniata.Instance.appDidLaunch(API_KEY, UID, ORG, LOGLEVEL);
        }

        public void OmTrack(string method, Dictionary<string, string> parameters)
        {
            OmniataSDK.Omniata.Instance.TrackOm(method, parameters);
        }

        public void TrackOmLoad(Dictionary<string, string> parameters)
        {
            OmniataSDK.Omniata.Instance.TrackOmLoad(parameters);
        }

        public void ChangeUserData(string newUid)
        {
            // A user change is done by launching the SDK again with the stored key and the new id,
            // passing the same fixed organization value and log level as OmniataManager's first
            // launch.
            OmniataSDK.Omniata.Instance.appDidLaunch(trackingKey,newUid,@"rus", OmniataSDK.Omniata.LogLevel.Debug);
        }
    }
}
