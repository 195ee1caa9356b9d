/*
 * Covers sign-in flows against the in-process server. These are the AppStart answer and its forced
 * log upload, refusal of an outdated game version, first-install registration, reconnecting a
 * saved user, a saved secret that no longer matches, and PG account register and connect across
 * installs. Each test starts from an emptied device folder. User files written by the SDK are read
 * back from disk, and the server's GameState is checked, to confirm what each side stored.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Sytebex.ClientSdk.API;
using Sytebex.ClientSdk.API.DataTypes;
using Sytebex.ClientSdk.Managers.User;
using Sytebex.ClientSdk.Web.DTO.Response;
using Xunit;

namespace Sytebex.Tests
{
    public class SignInTests
    {
        public SignInTests()
        {
            TestDevice.Reset();
        }

        [Fact]
        public void AppStartHandsOverTheServersVersionsAndFlags()
        {
            TestServer.Start();
            // With UploadLogs on, the AppStart answer asks for a log upload, which fires
            // onForceLogUploadReceived exactly once.
            TestServer.Settings.UploadLogs = true;
            try
            {
                using (var client = new SdkClient())
                {
                    AppStartResponseDto answer = null;
                    var uploadAsked = 0;
                    // AppStart is called directly rather than through Connected, so the raw answer
                    // can be captured.
                    client.api.onAppStartCompleted += (dto, error) => answer = dto;
                    client.api.onForceLogUploadReceived += () => uploadAsked++;
                    client.api.AppStart();
                    Assert.True(client.Pump(() => answer != null));
                    Assert.Equal("ok", answer.status);
                    Assert.Equal("universe-2", answer.latestUniverseVersion);
                    Assert.Equal("gameconfig-2", answer.latestClientGameConfigVersion);
                    Assert.Equal(1, uploadAsked);
                }
            }
            finally
            {
                TestServer.Settings.UploadLogs = false;
            }

            // A game version of 0.9.0 is refused: the state goes to UpdateApp and stays there over
            // 0.3 s more frames, and no connect result is ever reported.
            using (var outdated = new SdkClient("0.9.0"))
            {
                outdated.api.AppStart();
                Assert.True(outdated.Pump(() => outdated.api.Debug_GetUserManagerState() == UserManager.State.UpdateApp));
                outdated.Pump(() => false, 0.3);
                Assert.Equal(UserManager.State.UpdateApp, outdated.api.Debug_GetUserManagerState());
                Assert.Empty(outdated.connectResults);
            }
        }

        [Fact]
        public void NewInstallRegistersAndSyncsTheServersPlayerState()
        {
            using (var client = new SdkClient().Connected())
            {
                // Exactly one connect result, and it is null, meaning success.
                Assert.Equal(new Error[] { null }, client.connectResults.ToArray());
                var userId = client.api.GetLoginUser().userId;
                Assert.Equal(UserType.Anonymous, client.api.GetLoginUser().userType);
                var saved = JObject.Parse(File.ReadAllText(Path.Combine(TestDevice.FilesPath, "dev_user_data.json")));
                Assert.Equal(userId, (string)saved["userId"]);
                // The saved secret matches both the server's record and the one the API holds.
                Assert.Equal(TestServer.State.Find(userId).clientSecret, (string)saved["clientSecret"]);
                Assert.Equal(client.api.Debug_GetClientSecret(), (string)saved["clientSecret"]);

                // The first progression is JSON whose userId is the new user.
                Assert.Equal(userId, (string)JObject.Parse(client.progressions[0])["userId"]);
            }
        }

        [Fact]
        public void RelaunchReconnectsTheSavedUser()
        {
            string userId;
            using (var first = new SdkClient().Connected())
            {
                userId = first.api.GetLoginUser().userId;
            }
            // The first client is disposed, and the relaunch reads dev_user_data.json and
            // reconnects the same user id.
            using (var relaunched = new SdkClient().Connected())
            {
                Assert.Equal(userId, relaunched.api.GetLoginUser().userId);
                Assert.Null(relaunched.connectResults[0]);
            }

            var saved = Path.Combine(TestDevice.FilesPath, "dev_user_data.json");
            var data = JObject.Parse(File.ReadAllText(saved));
            // Overwrites only the saved secret, keeping the saved user id.
            data["clientSecret"] = "not-the-secret";
            File.WriteAllText(saved, data.ToString());
            using (var wrongSecret = new SdkClient())
            {
                wrongSecret.api.AppStart();
                Assert.True(wrongSecret.Pump(() => wrongSecret.connectResults.Count > 0));
                // The server answers invalid_credentials, and the manager waits to connect instead
                // of registering anew.
                Assert.Equal("invalid_credentials", wrongSecret.connectResults[0].ErrorCode);
                Assert.Equal(UserManager.State.WaitingToConnect, wrongSecret.api.Debug_GetUserManagerState());
                Assert.False(wrongSecret.api.IsConnected());
            }
        }

        [Fact]
        public void StudioAccountRegistersAndConnectsOnAnotherInstall()
        {
            // The name is unique per run because server accounts persist across tests in the
            // process.
            var username = "player-" + Guid.NewGuid().ToString("N");
            string userId;
            using (var client = new SdkClient().Connected())
            {
                userId = client.api.GetLoginUser().userId;
                // Registering upgrades the connected anonymous user; its result is the second
                // connect result.
                client.api.PgRegisterUser(username, "secret-password");
                Assert.True(client.Pump(() => client.connectResults.Count == 2));
                Assert.Null(client.connectResults[1]);
                Assert.Equal(UserType.PG, client.api.GetLoginUser().userType);
            }

            // Reset wipes only device files; the server keeps the account, so the new install gets
            // a different anonymous user.
            TestDevice.Reset();
            using (var otherInstall = new SdkClient().Connected())
            {
                Assert.NotEqual(userId, otherInstall.api.GetLoginUser().userId);
                otherInstall.api.PgConnect(username, "wrong-password");
                Assert.True(otherInstall.Pump(() => otherInstall.connectResults.Count == 2));
                Assert.Equal("invalid_credentials", otherInstall.connectResults[1].ErrorCode);

                // The right password switches this install to the original user id, allowing up to
                // 15 s.
                otherInstall.api.PgConnect(username, "secret-password");
                Assert.True(otherInstall.Pump(() => otherInstall.connectResults.Count == 3, 15));
                Assert.Null(otherInstall.connectResults[2]);
                var login = otherInstall.api.GetLoginUser();
                Assert.Equal(userId, login.userId);
                Assert.Equal(UserType.PG, login.userType);
                Assert.Equal(username, login.pgUsername);

                // Init marks that no failed result was seen; the handler is added after the
                // recording one and stores the state at the moment an error is reported.
                var stateAtResult = UserManager.State.Init;
                // The next Update may reconnect the saved account and hand on its result in the same pass.
                otherInstall.api.onConnectCompleted += error => { if (error != null) stateAtResult = otherInstall.api.Debug_GetUserManagerState(); };
                otherInstall.api.PgRegisterUser(username, "another");
                // At least four, because a reconnect may add a further result after the failure.
                Assert.True(otherInstall.Pump(() => otherInstall.connectResults.Count >= 4));
                Assert.Equal("username_taken", otherInstall.connectResults[3].ErrorCode);
                // At the moment username_taken is reported, the manager is already NotConnected.
                Assert.Equal(UserManager.State.NotConnected, stateAtResult);
            }
        }
    }
}
