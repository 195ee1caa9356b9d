/*
 * Plain data record for one tracking event, stored in the buffered tracker's JSON queue file and
 * read back from it.
 */
using System.Collections.Generic;
using Sytebex.Core.Utils;

namespace Sytebex.ClientSdk.Managers.Omniata
{
    public class OmniataEvent
    {
        public OmniataEventType eventType;
        public string eventName;
        public Dictionary<string, string> parameters;

        /// <summary>
        /// The parameterless constructor lets the JSON loader create events when it reads the queue
        /// file back.
        /// </summary>
        [Preserve]
        public OmniataEvent()
        {

        }

        public OmniataEvent(string eventName, OmniataEventType eventType, Dictionary<string, string> parameters)
        {
            this.eventName = eventName;
            this.eventType = eventType;
            this.parameters = parameters;
        }
    }
}
