/*
 * Tests the Facebook connect flow through SdkClient against the test server. A successful connect
 * turns the anonymous user into a Facebook user under the same id, stores the Facebook id on the
 * server and in the save data, and logs a tracking line. A cancelled login dialog leaves the
 * client connected and anonymous. A Facebook id already linked to another account switches a fresh
 * install to that account and counts one progression reset. The constructor resets the test
 * device, and the static FB settings a test changes are put back in finally blocks so the other
 * test sees its usual values.
 */
using System.Linq;
using Facebook.Unity;
using Sytebex.ClientSdk.API;
using UnityEngine;
using Xunit;

namespace Sytebex.Tests
{
    public class FacebookTests
    {
        public FacebookTests()
        {
            TestDevice.Reset();
        }

        [Fact]
        public void FacebookConnectSignsInTracksTheProfileAndLoadsThePicture()
        {
            var written = TestDevice.CaptureLog(LogType.Log);
            using (var client = new SdkClient().Connected())
            {
                var anonymousUser = client.api.GetLoginUser().userId;
                client.api.FacebookConnect();
                // The connect made by Connected() gives the first entry and FacebookConnect the
                // second, so the pump waits for Count 2 and for the picture to arrive.
                Assert.True(client.Pump(() => client.connectResults.Count == 2 && client.api.GetProfilePicture() != null));
                Assert.Null(client.connectResults[1]);
                Assert.Equal(UserType.Facebook, client.api.GetLoginUser().userType);
                // The id stays the same, so the anonymous account is converted in place rather
                // than replaced by a new one.
                Assert.Equal(anonymousUser, client.api.GetLoginUser().userId);
                Assert.Equal(FB.UserId, TestServer.State.Find(anonymousUser).facebookId);
                Assert.Equal(FB.UserId, client.saveData.GetUserData().fbUserId);
                var tracked = written.Single(line => line.StartsWith("Omniata om_user"));
                // These profile fields must reach the tracking line together with the environment
                // name, dev.
                Assert.Contains("gender=female om_locale=sv_SE om_timezone=1 environment=dev", tracked);
            }

            TestDevice.Reset();
            // The cancelled dialog still yields a second connect result, and it is null, so
            // cancelling is not reported as an error.
            FB.CancelLoginDialog = true;
            try
            {
                using (var client = new SdkClient().Connected())
                {
                    client.api.FacebookConnect();
                    Assert.True(client.Pump(() => client.connectResults.Count == 2));
                    Assert.Null(client.connectResults[1]);
                    Assert.True(client.api.IsConnected());
                    Assert.Equal(UserType.Anonymous, client.api.GetLoginUser().userType);
                    Assert.Null(client.api.GetProfilePicture());
                }
            }
            finally
            {
                FB.CancelLoginDialog = false;
            }
        }

        [Fact]
        public void AFacebookIdLinkedToAnotherAccountConnectsThatAccountAndResetsProgression()
        {
            FB.UserId = "100000000000002";
            try
            {
                string linkedUser;
                using (var first = new SdkClient().Connected())
                {
                    first.api.FacebookConnect();
                    Assert.True(first.Pump(() => first.connectResults.Count == 2));
                    linkedUser = first.api.GetLoginUser().userId;
                    Assert.Equal(0, first.progressionResets);
                }

                // The device is reset but the server keeps its state, so the next client acts as a
                // new install while the earlier Facebook link still exists.
                TestDevice.Reset();
                using (var otherInstall = new SdkClient().Connected())
                {
                    Assert.NotEqual(linkedUser, otherInstall.api.GetLoginUser().userId);
                    otherInstall.api.FacebookConnect();
                    Assert.True(otherInstall.Pump(() => otherInstall.connectResults.Count == 2));
                    Assert.Null(otherInstall.connectResults[1]);
                    Assert.Equal(linkedUser, otherInstall.api.GetLoginUser().userId);
                    Assert.Equal(UserType.Facebook, otherInstall.api.GetLoginUser().userType);
                    // Taking over the linked account counts exactly one progression reset, while
                    // the first client, which kept its own account, counted none.
                    Assert.Equal(1, otherInstall.progressionResets);
                }
            }
            finally
            {
                // Restores the id that the other test in this class reads through FB.UserId.
                FB.UserId = "100000000000001";
            }
        }
    }
}
