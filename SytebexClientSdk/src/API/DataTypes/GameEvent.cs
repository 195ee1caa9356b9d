/*
 * Serializable game event sent to the server, plus a small record of cheat flags. Built through
 * the full constructor, an event carries raw JSON data, the universe and config versions it was
 * made against, and an MD5 over its key fields with a fixed prefix.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using Sytebex.Core.Crypto;
using Sytebex.Core.Utils;

namespace Sytebex.ClientSdk.API.DataTypes
{
	public class GameEvent
	{
		[Preserve]
		public GameEvent() {}

		public GameEvent(string eventData, string eventId, string gameEventType, string createdOn, string universeHash, string gameConfigHash, bool canAge, CheatData cheatData, EventCallbackRaw callback)
		{
			// Wrapped in JRaw so the JSON text is written verbatim into the serialized event
			// rather than as a quoted string.
			this.eventData = new JRaw(eventData);
			this.callback = callback;
			this.cheatData = cheatData;
			this.gameEventType = gameEventType;
			this.canAge = canAge;
			this.createdOn = createdOn;
			this.universeVersion = universeHash;
			this.gameConfigVersion = gameConfigHash;
			this.eventId = eventId;
			// Reads universeVersion and gameConfigVersion, so it must stay after their
			// assignments; the parts are joined without separators.
			this.eventDataHash = Md5.CreateMd5("<EVENT_HASH_SALT>" + eventId +gameEventType + universeVersion + gameConfigVersion + eventData);
		}

		public JRaw eventData;
		public string eventId;
		public string gameEventType;
		public long age;

		[DefaultValue(false)]
		public bool canAge;
		public string createdOn;
		public string universeVersion;
		public string gameConfigVersion;
		public CheatData cheatData;

		[JsonProperty("d")]
		public string eventDataHash;

		/// <summary>
		/// Excluded from JSON, so the local response handler is never serialized.
		/// </summary>
		[JsonIgnore]
		public EventCallbackRaw callback;
	}

	public class CheatData
	{
		[Preserve]
		public CheatData(bool cheatEnabled, bool trackingEnabled)
		{
			this.cheatEnabled = cheatEnabled;
			this.trackingEnabled = trackingEnabled;
		}
		public bool cheatEnabled;
		public bool trackingEnabled;
	}
}
