namespace Sytebex.ClientSdk.Config
{
	public static class ServiceEndpoint {
		/// <summary>
		/// -1 means no port; any other value is appended as ":port" after the host.
		/// </summary>
		public static int port = -1;
		public static string protocol = "https";

		private static string PortStringPart {
			get {
				return port != -1 ? ":" + port : "";
			}
		}

		//The id's below map to the same index in the Service-enum class.:
		private static readonly string[] urls = new string[] {
			"{0}://api-{1}.game-backend.example{2}/player",
			"{0}://api-{1}.game-backend.example{2}/debug",
			"{0}://api-{1}.game-backend.example{2}/user",
			"{0}://api-{1}.game-backend.example{2}/game-event",
			"{0}://log-{1}.game-backend.example{2}/log",
			"{0}://channel-{1}.game-backend.example{2}/events",
			"{0}://admin-{1}.game-backend.example{2}/admin",

			"{0}://editor-secure.game-backend.example{1}/editor"
		};

		//==================== Get endpoint url methods below ================

		/// <summary>
		/// Form an URL that can be plugged into a service, get the url by giving it the enum-name of the service.
		/// </summary>
		/// <returns>The URL to use for the given service and environment</returns>
		/// <param name="service">A service (specified as enum)</param>
		/// <param name="environment">A target environment.</param>
		public static string GetUrl(Service service, string environment)
		{
			// The editor template has no environment placeholder, so the port takes slot {1};
			// adding an environment argument would put it in the host's place.
			if(service == Service.Editor){
				return string.Format(urls[(int)service], protocol, PortStringPart);
			} else {
				// The cast to int indexes urls, so the Service enum order must match the array
				// order, and a value beyond the array throws IndexOutOfRangeException.
				return string.Format(urls[(int)service], protocol, environment, PortStringPart);
			}
		}
	}

	/// <summary>
	/// Wrapper class for handling accessing config and creating endpoint links.
	/// </summary>
	public class ServiceEndpointData : source.ClientSdk.Config.IServiceEndpointData {
		private readonly EnvironmentData environmentData;

		public ServiceEndpointData(EnvironmentData environmentData) {
			this.environmentData = environmentData;
		}

		/// <summary>
		/// Reads EnvironmentUrl on every call, so a ChangeEnvironment takes effect on the next
		/// property access.
		/// </summary>
		private string GetUrl(Service service) {
			return ServiceEndpoint.GetUrl(service, environmentData.EnvironmentUrl);
		}

		// player
		public string PlayerService { get { return GetUrl(Service.Player); } }

		// debug
		public string DebugService { get { return GetUrl(Service.Debug); } }

		// user
		public string UserService { get { return GetUrl(Service.User); } }

		// game-event
		public string GameEventService { get { return GetUrl(Service.Event); } }

		// admin
		public string AdminService { get { return GetUrl(Service.Admin); } }

		// logging
		public string LogService { get { return GetUrl(Service.Log); } }

		// channel
		public string ChannelService { get { return GetUrl(Service.Channel); } }
	}
}
