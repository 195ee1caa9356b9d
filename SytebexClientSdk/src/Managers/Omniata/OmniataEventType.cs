/*
 * Kinds of tracking event: load, revenue or any other.
 */
namespace Sytebex.ClientSdk.Managers.Omniata
{
	public enum OmniataEventType { Load, Revenue, Other }
}
