/*
 * Outcome of a web request; HasError is true on timeout or on any non-empty error text.
 */
using System;

namespace Sytebex.ClientSdk.Web.DTO
{
    public class WwwResponse
    {
        public string error;
        public bool timeout;
        public string body;
        public string url;
        
        public bool HasError()
        {
            return timeout || !String.IsNullOrEmpty(error);
        }
    }
}
