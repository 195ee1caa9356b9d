/*
 * Keeps tracking events in a JSON file while they can't be sent, and replays them before the next
 * live event. BufferEvent appends to the file and marks the buffer as not clear. SendEvent first
 * flushes every stored event in saved order, empties the file and then sends the new event, so
 * buffered events reach the wrapper ahead of later ones.
 */
using System.Collections.Generic;
using Sytebex.UnityCommon.File;

namespace Sytebex.ClientSdk.Managers.Omniata
{
    public class OmniataBufferedTracker
    {
        private const string filename = "tracking_queue.json";
        private readonly IOmniataWrapper omniataWrapper;

        /// <summary>
        /// Starts false, so the first SendEvent after construction always reads the file and picks
        /// up events buffered in an earlier run.
        /// </summary>
        private bool bufferClear = false;

        public OmniataBufferedTracker(IOmniataWrapper omniataWrapper)
        {
            this.omniataWrapper = omniataWrapper;
        }

        public void SendEvent(OmniataEvent omniataEvent)
        {
            if (!bufferClear)
            {
                FlushAllBufferedEvents();
            }

            DoSendEvent(omniataEvent);
        }

        private void DoSendEvent(OmniataEvent omniataEvent)
        {
            switch (omniataEvent.eventType)
            {
                case OmniataEventType.Load:
                    // A null parameter dictionary is replaced by an empty one before it reaches
                    // the wrapper.
                    omniataWrapper.TrackOmLoad(omniataEvent.parameters ?? new Dictionary<string, string>());
                    break;
                case OmniataEventType.Revenue:
                    break;
                case OmniataEventType.Other:
                    omniataWrapper.OmTrack(omniataEvent.eventName, omniataEvent.parameters ?? new Dictionary<string, string>());
                    break;
            }

        }

        private void FlushAllBufferedEvents()
        {
            var queue = SaveLoad.LoadOrCreateJson<List<OmniataEvent>>(filename);
            foreach (var e in queue)
            {
                DoSendEvent(e);
            }

            // The emptied list is written back so replayed events are not sent again on a later
            // flush or the next launch.
            queue.Clear();
            SaveLoad.SaveJson(filename, queue);
            bufferClear = true;
        }

        public void BufferEvent(OmniataEvent omniataEvent)
        {
            var queue = SaveLoad.LoadOrCreateJson<List<OmniataEvent>>(filename);
            queue.Add(omniataEvent);
            SaveLoad.SaveJson(filename, queue);
            bufferClear = false;
        }
    }
}
