namespace Sytebex.ClientSdk.Config
{
	/// <summary>
	/// Holds the environment name and an optional URL part; the URL falls back to the name.
	/// </summary>
	public class EnvironmentData {
		private string environmentName;
		private string environmentUrl;
		/// <summary>
		/// The setter is private, so the name changes only through the constructor or
		/// ChangeEnvironment.
		/// </summary>
		public string EnvironmentName { get { return environmentName; } private set { environmentName = value; } }

		/// <summary>
		/// EnvironmentUrl can be used to create targeted endpoints, while EnvironmentName can be used to create environment targeted TMH topics.
		/// </summary>
		public string EnvironmentUrl { get {
				//If environmentUrl is not set, use same as environmentName.
				if(! string.IsNullOrEmpty(environmentUrl)){ return environmentUrl; } else { return environmentName;	}
			}
		}

		/// <summary>
		/// Overrides the set environmentName and environmentUrl.
		/// </summary>
		/// <param name="environmentName">Environment name.</param>
		/// <param name="environmentUrl">Environment URL.</param>
		public void ChangeEnvironment(string environmentName, string environmentUrl) {
			// Passing a null or empty URL makes EnvironmentUrl return the new name.
			this.environmentName = environmentName;
			this.environmentUrl = environmentUrl;
		}

		/// <summary>
		/// Constructor for EnvironmentData.
		/// </summary>
		/// <param name="environmentName">Environment name.</param>
		/// <param name="environmentUrl">Environment URL.</param>
		public EnvironmentData(string environmentName, string environmentUrl) {
			// environmentUrl may be null or empty; EnvironmentUrl then returns environmentName.
			this.environmentName = environmentName;
			this.environmentUrl = environmentUrl;
		}
	}
}
