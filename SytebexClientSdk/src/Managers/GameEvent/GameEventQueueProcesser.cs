/*
 * Holds the current user's game events in a queue that is saved to disk whenever events are added
 * or removed. A coroutine polling every 50 ms sends them to the game service in batches. A batch
 * goes out when the queue reaches the threshold or a flush was forced, and a full player state
 * download runs when one is requested and the queue is empty. The isSending flag keeps one request
 * in flight at a time, and each reply is checked against the user id captured when it was sent.
 * The retry tracker gates sending and sets batch size and timeout; accepted replies remove the
 * sent events, run their callbacks and raise warnings.
 */
using Sytebex.ClientSdk.API;
using Sytebex.ClientSdk.API.BatchResponse;
using Sytebex.ClientSdk.API.DataTypes;
using Sytebex.ClientSdk.Managers.GameEvent;
using Sytebex.ClientSdk.Retries;
using Sytebex.ClientSdk.Session;
using Sytebex.ClientSdk.Web;
using Sytebex.Core.Extensions;
using Sytebex.Core.Utils;
using Sytebex.UnityCommon;
using Sytebex.UnityCommon.File;
using Sytebex.UnityCommon.Json;
using Sytebex.UnityCommon.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SytebexDataTypes = Sytebex.ClientSdk.API.DataTypes;

namespace Sytebex.ClientSdk.Managers.GameEvent
{
    public class GameEventQueueProcesser
    {
        public delegate void FullSyncError(Error error);
        public delegate void GameEventBatchError(Error error);
        public delegate void GameEventWarning(string eventId, string message, bool skipLogUpload);

        public event GameEventBatchError onGameEventBatchError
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
        public event FullSyncError onFullSyncError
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

        public event GameEventWarning onGameEventWarning
        {
            add{
                gameEventWarningInvoker += value;
            }
            remove
            {
                gameEventWarningInvoker -= value;
            }
        }

        private readonly GameServiceClient gameServiceClient;
        private readonly IBatchResponseProcesser batchResponseProcesser;
        private readonly IGameStateSynchronizer gameStateSynchronizer;
        private readonly IClientSaveData saveData;
        private readonly string installId;
        private readonly string universeVersion;
        private readonly string gameConfigHash;

        /// <summary>
        /// Events waiting to be sent, oldest first; they leave it only after the server accepted
        /// the batch holding them.
        /// </summary>
        private Web.DTO.GameEvent.GameEventQueue gameEventQueue;

        /// <summary>
        /// Reads the user id from saveData on each use, so it names whichever user is stored now.
        /// With an empty or null id the name equals anonymousFilename, which is where events queued
        /// without a user id are kept.
        /// </summary>
        private string filename
        {
            get
            {
                return saveData.GetUserData().userId + anonymousFilename;
            }
        }

        private string anonymousFilename
        {
            get
            {
                return "_game_event_queue.json";
            }
        }

        /// <summary>
        /// Comes from the retry tracker, so it can change with the retry count.
        /// </summary>
        private int maxBatchSize
        {
            get
            {
                return retryTracker.GetBatchSizeAtCurrentRetryCount();
            }
        }

        /// <summary>
        /// Events ever counted minus those still queued. Example: 3 loaded plus 2 added gives an
        /// index of 5; with 1 still queued this is 4, so numbers up to 4 count as sent.
        /// </summary>
        private long lastSentQueueLappNummer
        {
            get
            {
                return currentGameEventQueueIndex - GetQueueSize();
            }
        }

        private readonly RetryTracker retryTracker;
        private readonly GameEventBatchCallbackDispatcher gameEventBatchCallbackDispatcher;

        /// <summary>
        /// Poll interval of the coroutine, 0.05 seconds.
        /// </summary>
        private int queuePollTimeMillis = 50;
        /// <summary>
        /// Queue length that starts a send without a forced flush.
        /// </summary>
        private int queueFlushThreshold = 20;

        /// <summary>
        /// Nonzero means keep sending even below the threshold. It is set to the queue length at
        /// each forced flush, including the one after each accepted batch, so it falls to 0 once
        /// the queue is drained.
        /// </summary>
        private int numberOfEventsToFlush = 0;
        /// <summary>
        /// True while a batch or full sync request is in flight; the coroutine starts nothing new
        /// meanwhile.
        /// </summary>
        private bool isSending = false;
        private bool failedLastSend = false;
        /// <summary>
        /// Pending full sync request; it stays set until a full sync succeeds without interruption.
        /// </summary>
        private bool doFullSync = false;
        /// <summary>
        /// Set when an event is queued while a full sync request is in flight.
        /// </summary>
        private bool fullSyncInterrupted = false;
        private bool isSendingFullSync = false;
        /// <summary>
        /// User id the queue was last loaded for; replies sent for another id are not applied.
        /// </summary>
        private string userId;

        private long currentGameEventQueueIndex;

        private GameEventBatchError gameEventBatchErrorInvoker = delegate { };
        private FullSyncError fullSyncErrorInvoker = delegate { };
        private GameEventWarning gameEventWarningInvoker = delegate { };

        public bool processGameEvents = true;

        private bool debug_failToReadResponseOfNextBatch = false;

        public GameEventQueueProcesser(GameServiceClient gameServiceClient, IBatchResponseProcesser batchResponseProcesser, IGameStateSynchronizer gameStateSynchronizer,
            ICoroutineStarter coroutineStarter, IClientSaveData saveData, string installId, string universeVersion, string gameConfigHash)
        {
            this.gameServiceClient = gameServiceClient;
            this.batchResponseProcesser = batchResponseProcesser;
            this.gameStateSynchronizer = gameStateSynchronizer;
            this.saveData = saveData;
            this.installId = installId;
            this.universeVersion = universeVersion;
            this.gameConfigHash = gameConfigHash;
            userId = saveData.GetUserData().userId;
            RegisterEvents();
            LoadGameEventQueue();
            // Starting the index at the loaded length makes the loaded events count as unsent: 3
            // loaded gives 3 - 3 = 0 sent.
            currentGameEventQueueIndex = gameEventQueue.gameEvents.Count;
            coroutineStarter.StartChildCoroutine(ProcessQueue());
            retryTracker = new RetryTracker(coroutineStarter);
            gameEventBatchCallbackDispatcher = new GameEventBatchCallbackDispatcher();
        }

        void RegisterEvents()
        {
            saveData.onUserDataSaved += OnUserDataPossiblyUpdated;
        }

        public bool IsMyMessageSent(long queueLappNummer)
        {
            return lastSentQueueLappNummer >= queueLappNummer;
        }

        /// <summary>
        /// The whole queue is written to disk before the number is returned, so the event is stored
        /// even if the app stops before sending it. A full sync in flight is marked interrupted and
        /// a flush forced, so the new event goes out before the state is downloaded again.
        /// </summary>
        public long AddToQueue(SytebexDataTypes.GameEvent gameEvent)
        {
            gameEventQueue.gameEvents.Add(gameEvent);
            SaveLoad.SaveJsonIgnoreDefaults(filename, gameEventQueue);
            currentGameEventQueueIndex++;
            if (isSendingFullSync)
            {
                fullSyncInterrupted = true;
                ForceQueueFlush();
                SPLogger.LogDebug("Interrupting full sync.");
            }
            return currentGameEventQueueIndex;
        }

        public void ForceQueueFlush()
        {
            numberOfEventsToFlush = gameEventQueue.gameEvents.Count;
        }

        public void AddFullSyncToEndOfQueue()
        {
            doFullSync = true;
        }

        public int GetQueueSize()
        {
            return gameEventQueue.gameEvents.Count;
        }

        public bool IsAtHighestRetryInterval()
        {
            return retryTracker.IsAtHighestRetryLength();
        }

        /// <summary>
        /// Runs on every save of user data. A change of user id, also to or from an empty one,
        /// reloads the queue.
        /// </summary>
        private void OnUserDataPossiblyUpdated(string newUserId)
        {
            // Null and empty ids count as the same, so switching between them is no change.
            var idChanged = userId != newUserId && !(string.IsNullOrEmpty(userId) && string.IsNullOrEmpty(newUserId));
            if (idChanged)
            {
                SPLogger.LogDebug("User id changed. Previous: " + userId + ", new: " + newUserId);
                if (string.IsNullOrEmpty(userId))
                {
                    // Leaving the anonymous state: the anonymous events are appended after those
                    // already stored for the new user and saved to the new user's file. The
                    // anonymous file is then emptied so they are not picked up again.
                    var oldGameEvents = gameEventQueue.gameEvents;
                    LoadGameEventQueue();
                    gameEventQueue.gameEvents.AddRange(oldGameEvents);
                    SaveLoad.SaveJson(filename, gameEventQueue);
                    SaveLoad.SaveJson(anonymousFilename, new Web.DTO.GameEvent.GameEventQueue());
                }
                else
                {
                    // Switching to another user, or to none, loads that queue. The old user's
                    // events stay in the old user's file, and the last sent number is kept, so
                    // they are not reported as sent.
                    var previousQueueSize = GetQueueSize();
                    LoadGameEventQueue();
                    // Example: 5 queued with an index of 10 gives 5 sent; loading a queue of 2
                    // moves the index to 7, and 7 - 2 is still 5.
                    currentGameEventQueueIndex += GetQueueSize() - previousQueueSize;
                }
                userId = newUserId;
            }
        }

        public bool IsSending()
        {
            return isSending;
        }

        public bool FailedLastSend()
        {
            return failedLastSend;
        }

        public void ResetRetryTimer()
        {
            retryTracker.ResetRetryCount();
        }

        private void LoadGameEventQueue()
        {
            gameEventQueue = SaveLoad.LoadOrCreateJson<Web.DTO.GameEvent.GameEventQueue>(filename);
        }

        /// <summary>
        /// A pending full sync goes before sending events, but only when the queue is empty. Each
        /// pass ends with one 50 ms wait, also when the peeked batch is empty.
        /// </summary>
        IEnumerator ProcessQueue()
        {
            while (true)
            {
                if (ShouldDoFullSync() && !isSending)
                {
                    DoFullSync();
                    yield return new WaitForSeconds(GetWaitingTimeInSeconds());
                }
                else
                {
                    var userHasSessionId = !string.IsNullOrEmpty(SessionHandler.SessionId);
                    var userHasUserId = !string.IsNullOrEmpty(saveData.GetUserData().userId);
                    if (userHasSessionId && !userHasUserId)
                        SPLogger.LogWarning("You have a session id but no user Id. How did this happen.");

                    if (ShouldSendEvent() && !isSending)
                    {
                        var gameEventsToSend = PeekFromQueue();

                        if (gameEventsToSend.Count == 0)
                        {
                            yield return new WaitForSeconds(GetWaitingTimeInSeconds());
                            continue;
                        }

                        SendBatchOfEvents(gameEventsToSend);
                    }
                    yield return new WaitForSeconds(GetWaitingTimeInSeconds());
                }
            }
        }

        private float GetWaitingTimeInSeconds()
        {
            return queuePollTimeMillis / 1000f;
        }

        /// <summary>
        /// The user id is captured now so a reply arriving after a user switch can be told apart
        /// and ignored.
        /// </summary>
        private void DoFullSync()
        {
            SPLogger.LogDebug("DOING FULL SYNC");
            isSending = true;
            isSendingFullSync = true;
            string requestedForUserId = saveData.GetUserData().userId;
            gameServiceClient.GetPlayerState(universeVersion, gameConfigHash, (GameServiceClient.GetPlayerResponseDto dto, Error error) =>
            {
                if (error == null)
                    OnFullSync(dto.player.ToString(), requestedForUserId);
                else
                    OnFullSync(null, requestedForUserId, error);
            });
        }

        private void OnFullSync(string serverUserProgression, string sentUserId, Error error = null)
        {
            try
            {
                // For another user the result is dropped; doFullSync stays set, so the sync runs
                // again later.
                var userIdDidNotChange = sentUserId == userId;
                if (userIdDidNotChange)
                {
                    var wasInterrupted = fullSyncInterrupted;
                    // The downloaded state predates the event queued during the request, so it is
                    // not applied and another full sync is requested, which waits until the queue
                    // is empty again.
                    if (wasInterrupted)
                    {
                        fullSyncInterrupted = false;
                        AddFullSyncToEndOfQueue();
                    }
                        
                    if (error == null)
                    {
                        // An interrupted reply also resets the retry count, since the request
                        // itself succeeded.
                        retryTracker.ResetRetryCount();
                        failedLastSend = false;
                        if (!wasInterrupted)
                        {
                            gameStateSynchronizer.OnAnyServerGameResponse();
                            gameStateSynchronizer.SetProgression(serverUserProgression);
                            doFullSync = false;
                        }
                    }
                    else
                    {
                        retryTracker.TriggerWaitForRetry();
                        failedLastSend = true;
                        fullSyncErrorInvoker(error);
                    }
                }
            }
            finally
            {
                // Cleared in finally, so a throwing synchronizer or error handler cannot leave the
                // loop blocked.
                isSending = false;
                isSendingFullSync = false;
            }
        }


        /// <summary>
        /// Age is recomputed on every send, so a resent event carries a larger age. Example:
        /// created 1500 ms before now gives an age of 1500. Events whose createdOn does not convert
        /// keep their previous age.
        /// </summary>
        private void SetAgeOnGameEvents(List<SytebexDataTypes.GameEvent> gameEvents)
        {
            foreach (var gameEvent in gameEvents)
            {
                var createdOn = gameEvent.createdOn.ToDateTimeUtcFromUnixMs();
                if (createdOn.HasValue)
                    gameEvent.age = CalculateAge(createdOn.Value, TimeManager.CurrentClientTimeUtc());
            }
        }

        private long CalculateAge(DateTime createdOn, DateTime utcNow)
        {
            return Convert.ToInt64((utcNow - createdOn).TotalMilliseconds);
        }

        private void SendBatchOfEvents(List<SytebexDataTypes.GameEvent> gameEvents)
        {
            try
            {
                // Set before the request and cleared by HandleGameEventResponse or by the catch
                // below.
                isSending = true;

                if (processGameEvents)
                {
                    SetAgeOnGameEvents(gameEvents);

                    var batchToSend = GameEventsSerializer.SerializeEventList(gameEvents, installId);
                    var userIdWhenSending = saveData.GetUserData().userId;
                    // userIdWhenSending lets the reply be matched to the user it was sent for.
                    gameServiceClient.GameEventBatch(batchToSend, saveData.GetUserData().userId, SessionHandler.SessionId, retryTracker.GetTimeoutAtCurrentRetryCount(),
                        delegate (string gameEventResultData, Error error)
                    {
                        HandleGameEventResponse(error, gameEvents, gameEventResultData, userIdWhenSending);
                    });
                }
                else
                {
                    // With processing off, the batch is answered at once as failed: it stays
                    // queued, the retry wait starts and the batch error event fires.
                    HandleGameEventResponse(Error.FakeError(), gameEvents, null, userId);
                }
            }
            catch(Exception e)
            {
                // The events stay queued; clearing isSending lets the next poll try again.
                SPLogger.LogError("Encountered exception when sending batch of gameEvents: " + e.Message);
                isSending = false;
            }
        }

        private void HandleGameEventResponse(Error error, List<SytebexDataTypes.GameEvent> gameEventsSent, string gameEventResultData, string sentUserId)
        {
            // Every response handled while the toggle is on is treated as failed.
            if (debug_failToReadResponseOfNextBatch)
                error = Error.FakeError();

            try
            {
                // A reply sent for a different user than the one now loaded removes nothing from
                // this queue; it only triggers a retry wait.
                var userIdDidNotChange = sentUserId == userId;
                if (userIdDidNotChange)
                {
                    if (error == null)
                    {
                        var gameEventResults = Json.DeserializeObject<Web.DTO.Response.GameEventResults>(gameEventResultData);
                        var gameEventErrors = GameEventErrorExtractor.GetAllGameEventErrorsWithWrapper(gameEventResults);

                        // One reconcile failure keeps the whole batch queued for a retry, and no
                        // callbacks run for it.
                        var containsRetryableError = HasRetryableError(gameEventErrors);
                        if (!containsRetryableError)
                        {

                            // Only the sent events are removed. The flush count is then set to
                            // what remains, so the rest is sent without waiting for the threshold.
                            RemoveFromQueue(gameEventsSent);
                            ForceQueueFlush();
                            retryTracker.ResetRetryCount();
                            failedLastSend = false;

                            gameEventBatchCallbackDispatcher.DispatchCallbacks(gameEventsSent, gameEventResults);

                            var batchResponse = batchResponseProcesser.DeserializeBatchResponse(gameEventResultData);

                            var updatePlayerState = batchResponseProcesser.WillUpdatePlayerState(batchResponse);

                            // Example: a batch with one non-reconcile error and 12 events still
                            // queued requests a full sync, and its batch response is then not
                            // processed. With the queue empty, no full sync is requested and the
                            // response is processed.
                            if (gameEventErrors.Count > 0 || updatePlayerState)
                            {
                                if (gameEventErrors.Count > 0)
                                {
                                    for (int i = 0; i < gameEventErrors.Count; i++)
                                    {
                                        var result = gameEventErrors[i];
                                        if (SendWarningForError(result.error))
                                        {
                                            SPLogger.LogWarning("Sync warning \"" + result.error.ErrorCode + "\" for eventId " + result.eventId);
                                            gameEventWarningInvoker(result.eventId, result.error.ErrorCode, result.skipUploadLogs);
                                        }
                                    }
                                }
                                if (updatePlayerState)
                                {
                                    SPLogger.LogWarning("Batch result contained player state.");
                                }

                                // Just set by ForceQueueFlush, so this is the number of events
                                // still queued.
                                if (numberOfEventsToFlush > 0)
                                    AddFullSyncToEndOfQueue();
                            }

                            // Also skipped when a full sync was already pending before this batch.
                            if (!doFullSync)
                            {
                                batchResponseProcesser.ProcessBatchResponse(batchResponse);
                            }
                        }
                        else
                        {
                            retryTracker.TriggerWaitForRetry();
                            failedLastSend = true;
                        }                            
                    }
                    else
                    {
                        retryTracker.TriggerWaitForRetry();
                        failedLastSend = true;
                        gameEventBatchErrorInvoker(error);
                    }
                }
                else
                {
                    retryTracker.TriggerWaitForRetry();
                }
            }
            finally
            {
                isSending = false;
            }
        }

        /// <summary>
        /// Only the FAILURE_RECONCILE result type makes the batch retry; every other failure counts
        /// as handled.
        /// </summary>
        private static bool HasRetryableError(List<GameEventErrorWrapper> errors)
        {
            for (int i = 0; i < errors.Count; i++)
            {
                var errorWrapper = errors[i];
                if (errorWrapper.eventResultType == "FAILURE_RECONCILE")
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Results with the AGED_MESSAGE code raise no warning; every other error code does.
        /// </summary>
        private static bool SendWarningForError(Error error)
        {
            var skipWarningOnCodeList = new HashSet<string> { "AGED_MESSAGE" };
            return !skipWarningOnCodeList.Contains(error.ErrorCode);
        }

        /// <summary>
        /// Waiting for an empty queue lets every queued event reach the server before its state is
        /// fetched.
        /// </summary>
        private bool ShouldDoFullSync()
        {
            var queueIsEmpty = gameEventQueue.gameEvents.Count == 0;
            var hasSessionId = !string.IsNullOrEmpty(SessionHandler.SessionId);
            return queueIsEmpty && hasSessionId && doFullSync && !retryTracker.WaitForRetry;
        }

        /// <summary>
        /// Example with the threshold of 20: 19 queued events wait unless a flush was forced. 20
        /// are sent once there is a session, a user id and no retry wait.
        /// </summary>
        private bool ShouldSendEvent()
        {
            var hasSessionId = !string.IsNullOrEmpty(SessionHandler.SessionId);
            var hasUserId = !string.IsNullOrEmpty(saveData.GetUserData().userId);
            var queueIsAboveThreshold = gameEventQueue.gameEvents.Count >= queueFlushThreshold;
            var hasQueueBeenForceFlushed = numberOfEventsToFlush > 0;
            var shouldFlushQueue = queueIsAboveThreshold || hasQueueBeenForceFlushed;
            return shouldFlushQueue && hasSessionId && hasUserId && !retryTracker.WaitForRetry;
        }

        /// <summary>
        /// Copies the oldest events up to the batch size; they stay in the queue until an accepted
        /// reply removes them.
        /// </summary>
        private List<SytebexDataTypes.GameEvent> PeekFromQueue()
        {
            var numberOfEventsToSend = Math.Min(gameEventQueue.gameEvents.Count, maxBatchSize);

            return gameEventQueue.gameEvents.GetRange(0, numberOfEventsToSend);
        }

        /// <summary>
        /// List.Remove takes out the first equal item, so events queued during the request stay.
        /// </summary>
        private void RemoveFromQueue(List<SytebexDataTypes.GameEvent> gameEventsToRemove)
        {
            foreach (SytebexDataTypes.GameEvent gameEvent in gameEventsToRemove)
            {
                gameEventQueue.gameEvents.Remove(gameEvent);
            }
            SaveLoad.SaveJsonIgnoreDefaults(filename, gameEventQueue);
        }

        /// <summary>
        /// The next user data save with a nonempty id is then handled as leaving the anonymous
        /// state.
        /// </summary>
        public void Debug_ClearUserId()
        {
            userId = null;
        }

        /// <summary>
        /// The index is not lowered, so cleared events count as sent: clearing 5 with an index of 5
        /// gives 5 sent.
        /// </summary>
        public void Debug_ClearMessages()
        {
            gameEventQueue.gameEvents.Clear();
            SaveLoad.SaveJsonIgnoreDefaults(filename, gameEventQueue);
        }

        public bool Debug_ToggleFailToReadResponseOfNextBatch()
        {
            debug_failToReadResponseOfNextBatch = !debug_failToReadResponseOfNextBatch;
            return debug_failToReadResponseOfNextBatch;
        }
    }
}
