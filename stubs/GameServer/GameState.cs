// Stand-in for the game's backend servers: the users, sessions and accepted game events, in memory.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public class GameServerSettings
    {
        public string LatestUniverseVersion { get; set; } = "universe-2";
        public string LatestClientGameConfigVersion { get; set; } = "gameconfig-2";
        public List<string> UniverseVersions { get; set; } = new List<string> { "universe-1", "universe-2" };
        public List<string> GameConfigVersions { get; set; } = new List<string> { "gameconfig-1", "gameconfig-2" };
        public string MinimumAppVersion { get; set; } = "1.0.0";
        public bool UploadLogs { get; set; }
        public string LogFolder { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sytebex-gameserver-logs");
        public int LongPollHoldMs { get; set; } = 3000;
    }

    public class User
    {
        public string userId;
        public string clientSecret;
        public string username;
        public string password;
        public string facebookId;
        public readonly List<JsonNode> events = new List<JsonNode>();
        public int polledEvents;
    }

    /// <summary>
    /// All access goes through one lock; the long poll waits on it for new events.
    /// </summary>
    public class GameState
    {
        private readonly Dictionary<string, User> users = new Dictionary<string, User>();
        private readonly Dictionary<string, string> sessionUsers = new Dictionary<string, string>();

        public readonly object sync = new object();

        public User NewUser(string clientSecret)
        {
            lock (sync)
            {
                var user = new User { userId = Guid.NewGuid().ToString("N"), clientSecret = clientSecret };
                users[user.userId] = user;
                return user;
            }
        }

        public User Find(string userId)
        {
            lock (sync)
            {
                User user;
                return userId != null && users.TryGetValue(userId, out user) ? user : null;
            }
        }

        public User FindBy(Func<User, bool> match)
        {
            lock (sync)
            {
                foreach (var user in users.Values)
                {
                    if (match(user))
                    {
                        return user;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// A user has one session at a time: a new one ends the one before.
        /// </summary>
        public string NewSession(User user)
        {
            lock (sync)
            {
                DropSessions(user.userId);
                var sessionId = Guid.NewGuid().ToString("N");
                sessionUsers[sessionId] = user.userId;
                return sessionId;
            }
        }

        public void DropSessions(string userId)
        {
            lock (sync)
            {
                foreach (var entry in new List<KeyValuePair<string, string>>(sessionUsers))
                {
                    if (entry.Value == userId)
                    {
                        sessionUsers.Remove(entry.Key);
                    }
                }
            }
        }

        /// <summary>
        /// The user of a live session, or null.
        /// </summary>
        public User SessionUser(string userId, string sessionId)
        {
            lock (sync)
            {
                string owner;
                return sessionId != null && sessionUsers.TryGetValue(sessionId, out owner) && owner == userId ? users[owner] : null;
            }
        }
    }
}
