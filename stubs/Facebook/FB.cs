// Stand-in for the Facebook sign-in SDK: just what the SDK calls. One stand-in account whose login
// succeeds unless the host has set the login dialog to be cancelled; Graph calls answer that
// account's profile and a blank placeholder picture (placeholder.png beside this file).
using System;
using System.Collections.Generic;
using System.IO;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result);

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; internal set; }
        public string TokenString { get; internal set; }
    }

    /// <summary>
    /// The login dialog has closed; FB.IsLoggedIn tells whether it logged in.
    /// </summary>
    public class LoginResult
    {
    }

    public class GraphResult
    {
        public string RawResult { get; internal set; }
        public string Error { get; internal set; }
    }

    public static class FB
    {
        /// <summary>
        /// The stand-in account's profile; the host may change it.
        /// </summary>
        public static string UserId = "100000000000001";
        public static string FirstName = "Alex";
        public static string Gender = "female";
        public static string Locale = "sv_SE";
        public static int Timezone = 1;

        /// <summary>
        /// Set by the host to make the user cancel the login dialog.
        /// </summary>
        public static bool CancelLoginDialog;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(string appId, InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            if (string.IsNullOrEmpty(appId))
            {
                throw new ArgumentException("Facebook app id is missing");
            }
            IsInitialized = true;
            onInitComplete();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<LoginResult> callback)
        {
            AccessToken.CurrentAccessToken = CancelLoginDialog ? null : new AccessToken { UserId = UserId, TokenString = Guid.NewGuid().ToString("N") };
            callback(new LoginResult());
        }

        /// <summary>
        /// Answers "/me?fields=..." with the account's profile and "/me/picture..." with the
        /// placeholder picture's URL, as raw JSON.
        /// </summary>
        public static void API(string query, FacebookDelegate<GraphResult> callback)
        {
            if (!IsLoggedIn)
            {
                callback(new GraphResult { Error = "Not logged in" });
            }
            else if (query.StartsWith("/me/picture"))
            {
                var picture = new Uri(Path.Combine(AppContext.BaseDirectory, "placeholder.png")).AbsoluteUri;
                callback(new GraphResult { RawResult = "{\"data\":{\"url\":\"" + picture + "\"}}" });
            }
            else if (query.StartsWith("/me?"))
            {
                callback(new GraphResult
                {
                    RawResult = "{\"id\":\"" + UserId + "\",\"first_name\":\"" + FirstName + "\",\"gender\":\"" + Gender +
                                "\",\"locale\":\"" + Locale + "\",\"timezone\":" + Timezone + "}"
                });
            }
            else
            {
                callback(new GraphResult { Error = "The stand-in does not answer " + query });
            }
        }
    }
}
