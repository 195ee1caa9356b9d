/*
 * Names the SDK's back-end services and, in a separate namespace, the contract that supplies each
 * service's endpoint as a string.
 */
namespace Sytebex.ClientSdk.Config
{
	public enum Service
	{
		Player,
		Debug,
		User,
		Event,
		Log,
		Channel,
		Admin,
		Editor
	}

}

namespace Sytebex.source.ClientSdk.Config
{
	public interface IServiceEndpointData
    {
		string PlayerService { get; }
		string DebugService { get; }
		string UserService { get; }
		string GameEventService { get; }
        string AdminService { get; }
        string LogService { get; }
	    string ChannelService { get; }
    }
}
