/*
 * Contract over the Omniata SDK: launch with key, user id and org, track events or loads, and
 * switch user or key.
 */
using System.Collections.Generic;
using OmniataSDK;

namespace Sytebex.ClientSdk.Managers.Omniata
{
    public interface IOmniataWrapper
    {
        void AppDidLaunch(string API_KEY, string UID, string ORG, OmniataSDK.Omniata.LogLevel LOGLEVEL);
        void OmTrack(string method, Dictionary<string, string> parameters);
        void TrackOmLoad(Dictionary<string, string> parameters);
        void ChangeUserData(string newUid);
        void ChangeTrackingKey(string newKey);
    }
}
