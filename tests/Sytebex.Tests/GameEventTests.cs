/*
 * Tests the game event pipeline end to end against the test server. Events go in through
 * SendGameEvent, are sent in batches, are answered through their callbacks, and the outcome shows
 * in the queue size, the sync status and the last-error flag. The tests cover server rejections
 * that raise sync warnings or missing-universe errors, a session dropped on the server that forces
 * a reconnect, clearing the user data between queued events, and the debug switches that pause
 * processing or make the client fail to read a batch response. The constructor resets the test
 * device, and each test uses one connected client.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Sytebex.ClientSdk.API;
using Sytebex.ClientSdk.API.DataTypes;
using Sytebex.ClientSdk.Session;
using Xunit;

namespace Sytebex.Tests
{
    public class GameEventTests
    {
        public GameEventTests()
        {
            TestDevice.Reset();
        }

        [Fact]
        public void EventsAreSentWithTheirCallbacksAndSynced()
        {
            using (var client = new SdkClient().Connected())
            {
                var answers = new List<string>();
                var errors = new List<Error>();
                EventCallbackRaw callback = (data, error) => { answers.Add(data); errors.Add(error); };
                client.api.SendGameEvent(SdkClient.NewEvent("COLLECT", "{\"coins\":1}", callback), false);
                var number = client.api.SendGameEvent(SdkClient.NewEvent("COLLECT", "{\"coins\":2}", callback), true);
                // Right after SendGameEvent returns, the event is not yet reported as sent,
                // because delivery happens only while frames are pumped.
                Assert.False(client.api.IsMyMessageSent(number));
                Assert.True(client.Pump(() => answers.Count == 2));

                // The callbacks fire in sending order, and each one gets its own event's data
                // back: coins 1, then coins 2.
                Assert.Equal(new[] { 1, 2 }, answers.Select(a => (int)JObject.Parse(a)["coins"]));
                Assert.Equal(new Error[] { null, null }, errors);
                Assert.True(client.api.IsMyMessageSent(number));
                Assert.Equal(0, client.api.GetGameEventQueueSize());
                Assert.Equal(SyncStatus.Ok, client.api.GetSyncStatus());
                Assert.False(client.api.WasLastGameEventError());
                // processedBatches holds the raw batch text, so the second event must appear in
                // one of them.
                Assert.Contains(client.processedBatches, batch => batch.Contains("\"coins\":2"));

                // The count is taken first, so that the pump waits for a progression newer than
                // any the connect already produced.
                var synced = client.progressions.Count;
                client.api.SyncGameStateFromServer();
                Assert.True(client.Pump(() => client.progressions.Count > synced));
                var events = (JArray)JObject.Parse(client.progressions.Last())["events"];
                // The server-side state lists both events in the order they were sent.
                Assert.Equal(new[] { 1, 2 }, events.Select(e => (int)e["eventData"]["coins"]));
            }
        }

        [Fact]
        public void RejectedEventsWarnAndUnknownUniversesAreReported()
        {
            using (var client = new SdkClient().Connected())
            {
                var warnings = new List<string>();
                var gameEventErrors = new List<Error>();
                client.api.onSyncWarningReceived += (eventId, message, skipLogUpload) => warnings.Add(message);
                client.api.onGameEventError += error => gameEventErrors.Add(error);

                Error rejected = null;
                // An empty event type is rejected with invalid_event, and the rejection reaches
                // both the event's callback and onSyncWarningReceived.
                client.api.SendGameEvent(SdkClient.NewEvent("", "{}", (data, error) => rejected = error), true);
                Assert.True(client.Pump(() => rejected != null));
                Assert.Equal("invalid_event", rejected.ErrorCode);
                Assert.Equal(new[] { "invalid_event" }, warnings);
                // SyncWarningReceived hands out the last warning once; the next call gets an empty
                // string.
                Assert.Equal("invalid_event", client.api.SyncWarningReceived());
                Assert.Equal(string.Empty, client.api.SyncWarningReceived());

                client.api.SendGameEvent(SdkClient.NewEvent("COLLECT", "{}", null, "universe-unknown"), true);
                Assert.True(client.Pump(() => gameEventErrors.Count > 0));
                Assert.Equal("missing_universe_version", gameEventErrors[0].ErrorCode);
                // The flag survives the call with true and is gone after the call with false:
                // true, then true, then false.
                Assert.True(client.api.UniverseMissingError(true));
                Assert.True(client.api.UniverseMissingError(false));
                Assert.False(client.api.UniverseMissingError(true));
                // The event that failed on a missing universe stays queued, and both the error
                // flag and the sync status show the failure.
                Assert.Equal(1, client.api.GetGameEventQueueSize());
                Assert.True(client.api.WasLastGameEventError());
                Assert.Equal(SyncStatus.Error, client.api.GetSyncStatus());
            }
        }

        [Fact]
        public void ADroppedSessionReconnectsAndDeliversTheQueuedEvent()
        {
            using (var client = new SdkClient().Connected())
            {
                var oldSession = SessionHandler.SessionId;
                var userId = client.api.GetLoginUser().userId;
                // The server forgets the user's sessions, so the next batch fails with
                // invalid_session.
                TestServer.State.DropSessions(userId);
                var gameEventErrors = new List<Error>();
                client.api.onGameEventError += error => gameEventErrors.Add(error);
                string answer = null;
                client.api.SendGameEvent(SdkClient.NewEvent("COLLECT", "{\"coins\":5}", (data, error) => answer = data), true);

                // The wait allows up to 15 seconds because the event arrives only after the client
                // reconnects and resends it.
                Assert.True(client.Pump(() => answer != null, 15));
                Assert.Equal("invalid_session", gameEventErrors[0].ErrorCode);
                // A second connect result shows that a reconnect happened; it kept the same user
                // but opened a new session.
                Assert.Equal(2, client.connectResults.Count);
                Assert.NotEqual(oldSession, SessionHandler.SessionId);
                Assert.Equal(userId, client.api.GetLoginUser().userId);
                Assert.Equal(0, client.api.GetGameEventQueueSize());
            }
        }

        [Fact]
        public void EventsQueuedAfterTheUserDataIsClearedLeaveTheFormerUsersEventsOut()
        {
            using (var client = new SdkClient().Connected())
            {
                client.api.SendGameEvent(SdkClient.NewEvent("COLLECT", "{}"), false);
                // Clearing the user data between the two sends leaves only the event queued
                // afterwards, so the queue holds 1, not 2.
                client.saveData.ClearAndSaveUserData();
                client.api.SendGameEvent(SdkClient.NewEvent("COLLECT", "{}"), false);
                Assert.Equal(1, client.api.GetGameEventQueueSize());
            }
        }

        [Fact]
        public void PausedOrUnreadBatchesStayQueued()
        {
            using (var client = new SdkClient().Connected())
            {
                client.api.Debug_SetProcessGameEvents(false);
                client.api.SendGameEvent(SdkClient.NewEvent("COLLECT", "{}"), true);
                // With processing paused, the send fails and raises the error flag, but the event
                // stays in the queue.
                Assert.True(client.Pump(() => client.api.WasLastGameEventError()));
                Assert.Equal(1, client.api.GetGameEventQueueSize());

                client.api.Debug_SetProcessGameEvents(true);
                // The toggle returns the new state, so true means the client will not read the
                // response to the next batch.
                Assert.True(client.api.Debug_ToggleFailToReadResponseOfNextBatch());
                // Resetting the retry timer makes the retry go out now instead of after the
                // back-off wait.
                client.api.ResetGameEventRetryTimer();
                var sent = TestServer.State.Find(client.api.GetLoginUser().userId).events.Count;
                // The server's event count rises, so the batch did arrive even though the client
                // will not read the answer.
                Assert.True(client.Pump(() => TestServer.State.Find(client.api.GetLoginUser().userId).events.Count > sent));
                // Pumping for a further 0.2 seconds lets the client handle the unread response
                // before the queue is checked.
                client.Pump(() => false, 0.2);
                Assert.Equal(1, client.api.GetGameEventQueueSize());
                Assert.True(client.api.WasLastGameEventError());

                // The toggle returns false, so the switch was still on after the failed batch, and
                // this call turns it off.
                Assert.False(client.api.Debug_ToggleFailToReadResponseOfNextBatch());
                client.api.ResetGameEventRetryTimer();
                Assert.True(client.Pump(() => client.api.GetGameEventQueueSize() == 0, 2));
                Assert.False(client.api.WasLastGameEventError());

                client.api.Debug_SetProcessGameEvents(false);
                client.api.SendGameEvent(SdkClient.NewEvent("COLLECT", "{}"), true);
                // The debug clear empties the queue even while processing is paused.
                client.api.Debug_ClearGameEventQueue();
                Assert.Equal(0, client.api.GetGameEventQueueSize());
            }
        }
    }
}
