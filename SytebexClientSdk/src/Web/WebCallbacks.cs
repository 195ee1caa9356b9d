/*
 * Web call completion shapes: error only, a typed DTO plus error, or a raw body string plus error.
 */
using Sytebex.ClientSdk.Web.DTO.Response;
using Sytebex.ClientSdk.API.DataTypes;

namespace Sytebex.ClientSdk.Web
{
	public delegate void WebCallback(Error error);

	public delegate void WebCallback<T>(T dto, Error error) where T : class;

	public delegate void RawWebCallback(string body, Error error);
}
