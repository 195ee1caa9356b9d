/*
 * Builds the body of a player event request, wrapped under the key playerEvent, carrying the event
 * type, data, versions and creation time.
 */
using Sytebex.ClientSdk.API.DataTypes;
using Sytebex.Core.Utils;

namespace Sytebex.ClientSdk.Web.DTO
{
    public class PlayerEventWrapper<T> where T : class
    {
        public PlayerEventRequest<T> playerEvent;
    }

    public class PlayerEventRequest<T> where T : class
    {
        public string playerEventType;
        public T playerEventData;
        public string universeVersion;
        public string gameConfigVersion;
        public string createdOn;
        public CheatData cheatData;

        public PlayerEventRequest(string playerEventType, T playerEventData, string universeVersion, string gameConfigVersion, string createdOn, bool trackingEnabled, bool cheat)
        {
            this.playerEventData = playerEventData;
            this.playerEventType = playerEventType;
            this.universeVersion = universeVersion;
            this.gameConfigVersion = gameConfigVersion;
            this.createdOn = createdOn;
            
            // Cheat forces tracking off, and cheatData is set only when either flag deviates:
            // cheat true gives CheatData(true, false), tracking off alone gives CheatData(false,
            // false), and the normal case leaves it null.
            if (cheat)
            {
                trackingEnabled = false;
            }
            
            if (cheat || !trackingEnabled)
            {
                this.cheatData = new CheatData(cheat, trackingEnabled);
            }
        }
    }
}
