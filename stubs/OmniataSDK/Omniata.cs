// Stand-in for the Omniata tracking SDK: each tracked event is written with Debug.Log (method, uid
// and parameters); nothing is sent.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OmniataSDK
{
    public class Omniata
    {
        public enum LogLevel
        {
            Debug
        }

        public static readonly Omniata Instance = new Omniata();

        private string uid;

        /// <summary>
        /// Starts tracking for the user uid; later events are tracked under it.
        /// </summary>
        public void appDidLaunch(string apiKey, string uid, string org, LogLevel logLevel)
        {
            this.uid = uid;
            Debug.Log("Omniata appDidLaunch uid=" + uid + " org=" + org);
        }

        public void TrackOm(string method, Dictionary<string, string> parameters)
        {
            Debug.Log("Omniata " + method + " uid=" + uid + " " + string.Join(" ", parameters.Select(p => p.Key + "=" + p.Value)));
        }

        public void TrackOmLoad(Dictionary<string, string> parameters)
        {
            TrackOm("om_load", parameters);
        }
    }
}
