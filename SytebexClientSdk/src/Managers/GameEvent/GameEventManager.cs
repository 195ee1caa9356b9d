/*
 * Exposes the game event queue to the rest of the SDK through a thinner API. The constructor
 * subscribes once to the queue processor's batch error, full sync error and warning events and
 * re-raises them to this class's own subscribers. Every other public method forwards to the
 * processor. Callers queue events with GameEvent, keep the returned number and poll
 * IsMyMessageSent with it; SyncGameState asks for a full state download after the queued events.
 */
using Sytebex.ClientSdk.API.BatchResponse;
using Sytebex.ClientSdk.API.DataTypes;
using Sytebex.ClientSdk.Managers.GameEvent;
using Sytebex.ClientSdk.Session;
using Sytebex.ClientSdk.Web;
using Sytebex.UnityCommon;
using Sytebex.UnityCommon.File;
using Sytebex.UnityCommon.Json;
using Sytebex.UnityCommon.Logging;
using SytebexDataTypes = Sytebex.ClientSdk.API.DataTypes;
using Sytebex.ClientSdk.Retries;
using UnityEngine;
using Sytebex.Core.Extensions;
using Sytebex.ClientSdk.API;
using Sytebex.Core.Utils;
using Newtonsoft.Json;
using Sytebex.ClientSdk.Web.DTO.Response;
using Sytebex.ClientSdk.Web.DTO.GameEvent;

namespace Sytebex.ClientSdk.Managers.GameEvent
{
    public class GameEventManager
    {
        /// <summary>
        /// Subscribers attach to this class's invoker, not to the processor, and are reached
        /// through the forwarding handler registered in the constructor.
        /// </summary>
        public event GameEventQueueProcesser.GameEventBatchError onGameEventBatchError
        {
            add
            {
                gameEventBatchErrorInvoker += value;
            }
            remove
            {
                gameEventBatchErrorInvoker -= value;
            }
        }
        public event GameEventQueueProcesser.FullSyncError onFullSyncError
        {
            add
            {
                fullSyncErrorInvoker += value;
            }
            remove
            {
                fullSyncErrorInvoker -= value;
            }
        }

        public event GameEventQueueProcesser.GameEventWarning onGameEventWarning
        {
            add
            {
                gameEventWarningInvoker += value;
            }
            remove
            {
                gameEventWarningInvoker -= value;
            }
        }


        private readonly GameEventQueueProcesser gameEventQueueProcesser;
        private readonly GameServiceClient gameServiceClient;

        /// <summary>
        /// Starting from an empty delegate lets the forwarders call the invoker when nobody has
        /// subscribed, and after the last subscriber is removed.
        /// </summary>
        private GameEventQueueProcesser.GameEventBatchError gameEventBatchErrorInvoker = delegate { };
        private GameEventQueueProcesser.FullSyncError fullSyncErrorInvoker = delegate { };
        private GameEventQueueProcesser.GameEventWarning gameEventWarningInvoker = delegate { };

        public GameEventManager(GameEventQueueProcesser gameEventQueueProcesser, GameServiceClient gameServiceClient)
        {
            this.gameEventQueueProcesser = gameEventQueueProcesser;
            this.gameServiceClient = gameServiceClient;
            gameEventQueueProcesser.onGameEventBatchError += OnGameEventBatchError;
            gameEventQueueProcesser.onGameEventWarning += OnGameEventWarning;
            gameEventQueueProcesser.onFullSyncError += OnFullSyncError;
        }

        private void OnGameEventWarning(string eventId, string message, bool skipLogUpload)
        {
            gameEventWarningInvoker(eventId, message, skipLogUpload);
        }

        private void OnGameEventBatchError(Error error)
        {
          gameEventBatchErrorInvoker(error);
        }

        private void OnFullSyncError(Error error)
        {
            fullSyncErrorInvoker(error);
        }

        /// <summary>
        /// Example: with 3 events loaded at start, adding one returns 4, which IsMyMessageSent
        /// reports as sent once all 4 have left the queue. A forced flush only marks the queue; the
        /// sending happens on the processor's next poll.
        /// </summary>
        public long GameEvent(SytebexDataTypes.GameEvent gameEvent, bool forceFlushBuffer)
        {
            var queueLappNummer = gameEventQueueProcesser.AddToQueue(gameEvent);

            if (forceFlushBuffer)
                gameEventQueueProcesser.ForceQueueFlush();

            return queueLappNummer;
        }

        public int GetGameEventQueueSize()
        {
            return gameEventQueueProcesser.GetQueueSize();
        }

        public bool IsMyMessageSent(long queueLappNummer)
        {
            return gameEventQueueProcesser.IsMyMessageSent(queueLappNummer);
        }

        /// <summary>
        /// The full sync starts only once the queue is empty, so forcing the flush lets the pending
        /// events go out first.
        /// </summary>
        public void SyncGameState()
        {
            gameEventQueueProcesser.AddFullSyncToEndOfQueue();
            gameEventQueueProcesser.ForceQueueFlush();
        }

        public void ForceQueueFlush()
        {
            gameEventQueueProcesser.ForceQueueFlush();
        }

        public void ResetRetryTimer()
        {
            gameEventQueueProcesser.ResetRetryTimer();
        }

        public void Debug_ClearMessages()
        {
            gameEventQueueProcesser.Debug_ClearMessages();
        }

        public bool Debug_ToggleFailToReadResponseOfNextBatch()
        {
            return gameEventQueueProcesser.Debug_ToggleFailToReadResponseOfNextBatch();
        }

        public bool IsRetryTrackerAtMaxRetryInterval()
        {
            return gameEventQueueProcesser.IsAtHighestRetryInterval();
        }

        /// <summary>
        /// With false, batches are not sent: each one is answered as a failure, so its events stay
        /// queued and the retry wait is triggered.
        /// </summary>
        public void SetProcessGameEvents(bool processGameEvents)
        {
            gameEventQueueProcesser.processGameEvents = processGameEvents;
        }
    }
}
