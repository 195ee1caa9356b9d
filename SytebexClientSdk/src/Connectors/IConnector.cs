/*
 * Connector login callback, reporting the user id and any error.
 */
using Sytebex.ClientSdk.API.DataTypes;
namespace Sytebex.ClientSdk.Connectors
{
	public delegate void ConnectCompleted(string userId, Error error = null);
}
