/*
 * Exercises the SDK's service features against the in-process server. These cover universe and
 * game-config downloads and when stored downloads are dropped, tracking buffered before login, log
 * upload, focus changes and retry backoff, debug calls and the long poller. xUnit makes a new
 * instance per test, so the constructor empties the device folder before each one. The server and
 * its settings live for the whole run, so tests that change settings restore them in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Sytebex.ClientSdk.API.DataTypes;
using Sytebex.ClientSdk.Config;
using Sytebex.ClientSdk.Managers.GameConfig;
using Sytebex.ClientSdk.Managers.Universe;
using Sytebex.ClientSdk.Managers.User;
using Sytebex.ClientSdk.Retries;
using Sytebex.ClientSdk.Session;
using Sytebex.ClientSdk.Web;
using Sytebex.ClientSdk.Web.DTO.Request;
using UnityEngine;
using Xunit;

namespace Sytebex.Tests
{
    public class ServiceTests
    {
        public ServiceTests()
        {
            TestDevice.Reset();
        }

        [Fact]
        public void AppStartDownloadsTheLatestUniverseAndGameConfigTheServerHas()
        {
            using (var client = new SdkClient().Connected())
            {
                Assert.True(client.Pump(() => client.api.UniverseIsUpdated() && client.gameConfigs.TryLoadLatestVersion() != ""));
                Assert.Contains("gameconfig-2", client.gameConfigs.TryLoadLatestVersion());
                // A fresh manager reading the same dev folder finds universe-2, which shows the
                // download was written to disk.
                Assert.Contains("universe-2", new UniverseVersionManager("universe-1", "dev").GetLatestUniverse());
            }

            // Clears the stored downloads so this part starts from the built-in versions only.
            TestDevice.Reset();
            TestServer.Settings.LatestUniverseVersion = "universe-9";
            TestServer.Settings.LatestClientGameConfigVersion = "gameconfig-9";
            try
            {
                using (var client = new SdkClient().Connected())
                {
                    // Runs half a second of frames; after that the client is expected to have
                    // stored nothing for the versions named above.
                    client.Pump(() => false, 0.5);
                    Assert.False(client.api.UniverseIsUpdated());
                    Assert.Equal("", client.gameConfigs.TryLoadLatestVersion());
                }
            }
            finally
            {
                // Restored for the other tests, which expect the server to offer universe-2 and
                // gameconfig-2.
                TestServer.Settings.LatestUniverseVersion = "universe-2";
                TestServer.Settings.LatestClientGameConfigVersion = "gameconfig-2";
            }
        }

        [Fact]
        public void DownloadsAreDroppedByANewBuiltInVersionOrWhenTheServerAsksForTheBuiltInOne()
        {
            // A stored universe-2 beside built-in universe-1 is reported as latest.
            new UniverseVersionManager("universe-1", "dev").SetUniverseForVersion("universe-2", "{}");
            Assert.Equal("universe-2", new UniverseVersionManager("universe-1", "dev").GetLatestVersion());
            // A manager built with another built-in version reports its own and drops the stored
            // download, even though universe-0 is lower.
            Assert.Equal("universe-0", new UniverseVersionManager("universe-0", "dev").GetLatestVersion());
            // Only the metadata file is left in the folder after the drop.
            Assert.Equal(new[] { "universionMeta.data" }, Directory.GetFiles(Path.Combine(TestDevice.FilesPath, "universions", "dev")).Select(Path.GetFileName));

            new GameConfigVersionManager("gameconfig-1", "dev").SetGameConfigForVersion("gameconfig-2", "{}");
            Assert.Equal("gameconfig-2", new GameConfigVersionManager("gameconfig-1", "dev").GetLatestVersion());
            Assert.Equal("gameconfig-3", new GameConfigVersionManager("gameconfig-3", "dev").GetLatestVersion());
            Assert.Equal("gameconfig-1", new GameConfigVersionManager("gameconfig-1", "dev").GetLatestVersion());
            Assert.Equal(new[] { "gameconfigmeta.data" }, Directory.GetFiles(Path.Combine(TestDevice.FilesPath, "gameconfigs", "dev")).Select(Path.GetFileName));

            // Stores a download again, then has the server name the built-in version as latest.
            new GameConfigVersionManager("gameconfig-1", "dev").SetGameConfigForVersion("gameconfig-2", "{}");
            TestServer.Settings.LatestClientGameConfigVersion = "gameconfig-1";
            try
            {
                using (var client = new SdkClient().Connected())
                {
                    Assert.True(client.Pump(() => client.gameConfigs.IsLatestBuiltInVersion()));
                    // Once the server asks for the built-in version, the stored download no longer
                    // loads.
                    Assert.Equal("", client.gameConfigs.TryLoadLatestVersion());
                }
            }
            finally
            {
                TestServer.Settings.LatestClientGameConfigVersion = "gameconfig-2";
            }
        }

        [Fact]
        public void TrackingIsBufferedUntilTheUserIsKnown()
        {
            // Subscribed before the client exists so launch-time lines are caught; the handler is
            // never removed.
            var written = TestDevice.CaptureLog(LogType.Log);
            using (var client = new SdkClient())
            {
                client.api.TrackCustomEvent("before_login", new Dictionary<string, string> { { "step", "1" } });
                // Before login the event is only queued on disk, behind the load event queued when
                // the client was built, and nothing is logged for the load event yet.
                var queue = JArray.Parse(File.ReadAllText(Path.Combine(TestDevice.FilesPath, "tracking_queue.json")));
                Assert.Equal(new[] { "om_load", "before_login" }, queue.Select(e => (string)e["eventName"]));
                Assert.DoesNotContain(written, line => line.StartsWith("Omniata om_load"));

                client.Connected();
                var userId = client.api.GetLoginUser().userId;
                client.api.TrackCustomEvent("after_login", new Dictionary<string, string> { { "step", "2" } });
                var tracked = written.Where(line => line.StartsWith("Omniata ")).ToList();
                // Split(' ')[1] takes the event name, the second word of each line; after
                // connecting, the queue is sent in order behind the launch event.
                Assert.Equal(new[] { "appDidLaunch", "om_load", "before_login", "after_login" }, tracked.Select(line => line.Split(' ')[1]));
                Assert.EndsWith("step=2", tracked[3]);
                Assert.Contains("uid=" + userId, tracked[3]);
                // The queue file is emptied once its events are sent.
                Assert.Empty(JArray.Parse(File.ReadAllText(Path.Combine(TestDevice.FilesPath, "tracking_queue.json"))));

                client.api.Debug_RegisterNewUser();
                Assert.True(client.Pump(() => client.api.GetLoginUser().userId != userId && client.api.IsConnected()));
                // Registering a new user logs a fresh launch event carrying the new user id.
                Assert.Contains("Omniata appDidLaunch uid=" + client.api.GetLoginUser().userId + " org=rus", written);
            }
        }

        [Fact]
        public void LogsAreUploadedWithTheirMetadata()
        {
            using (var client = new SdkClient().Connected())
            {
                var userId = client.api.GetLoginUser().userId;
                var metadata = new LogMetadata("phone", "android", userId, "universe-1", "gameconfig-1", LogCategory.UserReport, UploadType.Manual,
                    "none", InputSource.Device, "debug data", "Android", "1.0.0", "hash", DateTime.UtcNow, "event-1", "log-1", "thorlog.log");
                var done = false;
                Error uploadError = null;
                // The callback sets done; a null error means the upload succeeded.
                client.api.Debug_UploadStringToLogService("the log text", metadata, error => { uploadError = error; done = true; });
                Assert.True(client.Pump(() => done));
                Assert.Null(uploadError);
                // The server writes one file per upload into LogFolder, named after the user id;
                // Single fails if none or several match.
                var stored = File.ReadAllText(Directory.GetFiles(TestServer.Settings.LogFolder, userId + "-*.log").Single());
                // The stored file opens with the metadata as key=value text, followed by the debug
                // data and the log text.
                Assert.StartsWith("deviceName=phone", stored);
                Assert.Contains("logCategory=UserReport", stored);
                Assert.Contains("debug data", stored);
                Assert.Contains("the log text", stored);
            }
        }

        [Fact]
        public void RegainingFocusKeepsTheSessionAndRetriesAtOnce()
        {
            using (var client = new SdkClient().Connected())
            {
                var session = SessionHandler.SessionId;
                // With processing off, the sent event fails, and WasLastGameEventError turns true.
                client.api.Debug_SetProcessGameEvents(false);
                client.api.SendGameEvent(SdkClient.NewEvent("COLLECT", "{}"), true);
                Assert.True(client.Pump(() => client.api.WasLastGameEventError()));
                client.api.Debug_SetProcessGameEvents(true);

                client.api.OnApplicationFocus(false);
                // Losing and regaining focus sends the queued event within 1.5 s, in the same
                // session and without marking the server down.
                client.api.OnApplicationFocus(true);
                Assert.True(client.Pump(() => client.api.GetGameEventQueueSize() == 0, 1.5));
                Assert.True(client.api.IsConnected());
                Assert.Equal(session, SessionHandler.SessionId);
                Assert.False(client.api.IsServerDown());
            }

            // The tracker is tested alone, with a TestGame as its coroutine owner.
            var tracker = new RetryTracker(new TestGame());
            for (int i = 0; i < 4; i++)
            {
                tracker.TriggerWaitForRetry();
            }
            // After four triggers it waits, with a 20000 ms timeout and a batch size of 1, but is
            // not yet at the highest step.
            Assert.True(tracker.WaitForRetry);
            Assert.False(tracker.IsAtHighestRetryLength());
            Assert.Equal(20000, tracker.GetTimeoutAtCurrentRetryCount());
            Assert.Equal(1, tracker.GetBatchSizeAtCurrentRetryCount());
            // The fifth trigger reaches the highest step; ResetRetryCount clears both the wait and
            // the highest-step flag.
            tracker.TriggerWaitForRetry();
            Assert.True(tracker.IsAtHighestRetryLength());
            tracker.ResetRetryCount();
            Assert.False(tracker.WaitForRetry);
            Assert.False(tracker.IsAtHighestRetryLength());
        }

        [Fact]
        public void DebugCallsLogOutChangeEnvironmentAndTimeOut()
        {
            var logLines = TestDevice.CaptureLog(LogType.Log);
            using (var client = new SdkClient().Connected())
            {
                Assert.Equal(UserManager.State.Connected, client.api.Debug_GetUserManagerState());
                client.api.Debug_TestTimeout();
                // Allows up to 6 s for the timeout log line.
                Assert.True(client.Pump(() => logLines.Contains("A TIMEOUT WAS HAD"), 6));

                var devUser = client.api.GetLoginUser().userId;
                // An event is queued with processing off, so the logout below must empty the
                // queue.
                client.api.Debug_SetProcessGameEvents(false);
                client.api.SendGameEvent(SdkClient.NewEvent("COLLECT", "{}"), false);
                // Logging out clears the user id, the client secret and the event queue, and
                // leaves the manager NotConnected.
                client.api.Debug_LogOut();
                Assert.Null(client.api.GetLoginUser().userId);
                Assert.Null(client.api.Debug_GetClientSecret());
                Assert.Equal(0, client.api.GetGameEventQueueSize());
                Assert.Equal(UserManager.State.NotConnected, client.api.Debug_GetUserManagerState());
                client.api.Debug_SetProcessGameEvents(true);
                Assert.True(client.Pump(() => client.api.IsConnected()));
                devUser = client.api.GetLoginUser().userId;

                // Changing environment resets progression once, renames the shared environment
                // object to qa, clears the user and connects again.
                client.api.Debug_ChangeEnvironment("qa", null, "qa-tracking-key");
                Assert.Equal(1, client.progressionResets);
                Assert.Equal("qa", client.environment.EnvironmentName);
                Assert.Null(client.api.GetLoginUser().userId);
                Assert.True(client.Pump(() => client.api.IsConnected()));
                // Each environment keeps its own user file named after the environment: the qa
                // file holds the new user, and the dev file still holds the dev user.
                var qaUser = JObject.Parse(File.ReadAllText(Path.Combine(TestDevice.FilesPath, "qa_user_data.json")));
                Assert.Equal(client.api.GetLoginUser().userId, (string)qaUser["userId"]);
                Assert.NotEqual(devUser, (string)qaUser["userId"]);
                Assert.Equal(devUser, (string)JObject.Parse(File.ReadAllText(Path.Combine(TestDevice.FilesPath, "dev_user_data.json")))["userId"]);
            }
        }

        [Fact]
        public void LongPollerReceivesAcceptedEventsAndReconnectsAfterADroppedSession()
        {
            using (var client = new SdkClient().Connected())
            {
                // The poller targets the channel service URL with a trailing slash and uses the
                // client as its coroutine owner.
                var poller = new LongPoller(new ServiceEndpointData(client.environment).ChannelService + "/", client, client.saveData, client.api);
                var received = new List<string>();
                var errors = new List<Error>();
                // Results are split by whether an error came with them.
                poller.onPollDataReceived += (data, error) => { if (error == null) received.Add(data); else errors.Add(error); };
                poller.SetPostData("{}");
                poller.SetPollActive(true);

                var gameEvent = SdkClient.NewEvent("COLLECT", "{\"coins\":7}");
                client.api.SendGameEvent(gameEvent, true);
                // The event sent through the API reaches the poller as data containing its event
                // id.
                Assert.True(client.Pump(() => received.Any(data => data.Contains(gameEvent.eventId)), 10));

                // Dropping the user's server sessions makes the next poll fail with
                // invalid_session.
                TestServer.State.DropSessions(client.api.GetLoginUser().userId);
                Assert.True(client.Pump(() => errors.Count > 0, 10));
                Assert.Equal("invalid_session", errors[0].ErrorCode);
                // The SDK reconnects by itself, and the second connect result is null, meaning
                // success.
                Assert.True(client.Pump(() => client.connectResults.Count == 2 && client.api.IsConnected()));
                Assert.Null(client.connectResults[1]);
            }
        }
    }
}
