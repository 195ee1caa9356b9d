/*
 * Static helpers around Unity's WWW class for the SDK's HTTP traffic. Get and the Post methods
 * build requests with headers, optional gzip and debug logging. LogResponse filters response
 * logging by level. GetErrorFromResponse turns an error body into an API Error, falling back to an
 * unreadable_error Error when the body cannot be parsed. Basic auth header builders and a
 * character replacer complete the set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sytebex.Core.Extensions;
using Sytebex.Core.Utils;
using Sytebex.source.Core.Zip;
using Newtonsoft.Json;
using UnityEngine;
using Sytebex.UnityCommon.Logging;
using Sytebex.UnityCommon.Json;
using Sytebex.ClientSdk.Web.DTO;
using Sytebex.ClientSdk.Web.DTO.Response;
using Error = Sytebex.ClientSdk.API.DataTypes.Error;

namespace Sytebex.ClientSdk.Web
{
    public class WwwWebHelper
    {
        public static void LogResponse(WwwResponse wwwResponse, ResponseLogLevel responseLogLevel, bool truncateVerboseLog = false)
        {
            // Timed-out responses are never logged here, whatever the level.
            if (!wwwResponse.timeout)
            {
                LogResponse(wwwResponse.error, wwwResponse.url, wwwResponse.body, truncateVerboseLog, responseLogLevel);
            }
        }
        public static void LogResponse(WWW www, ResponseLogLevel responseLogLevel, bool truncateVerboseLog = false)
        {
            LogResponse(www.error, www.url, www.text, truncateVerboseLog, responseLogLevel);
        }

        /// <summary>
        /// Skip logs nothing and OnlyError logs only failures; any other level also logs successes
        /// at debug under the Network flag.
        /// </summary>
        private static void LogResponse(string wwwError, string wwwUrl, string wwwBody, bool truncateVerboseLog, ResponseLogLevel responseLogLevel)
        {
            if(responseLogLevel == ResponseLogLevel.Skip)
            {
                return;
            }
            if(String.IsNullOrEmpty(wwwError))
            {
                if(responseLogLevel == ResponseLogLevel.OnlyError)
                {
                    return;
                }

                if (truncateVerboseLog)
                {
                    // With truncation on, a null body logs nothing, whereas the untruncated branch
                    // logs even a null body.
                    if (wwwBody != null)
                    {
                        // The body passes through Truncate(500) before logging.
                        SPLogger.LogDebug("Response from request: " + wwwUrl + ": " + wwwBody.Truncate(500) + " (possibly truncated)", VerboseLoggingFlags.Network);
                    }
                }
                else
                {
                    SPLogger.LogDebug("Response from request: " + wwwUrl + ": " + wwwBody, VerboseLoggingFlags.Network);
                }
            }
            else
            {
                // Errors are logged as warnings with the full body, regardless of truncation.
                SPLogger.LogWarning("Error in response from request: " + wwwUrl + ": " + wwwError + ": " + wwwBody);
            }
        }

        public static WWW Get(string url, Dictionary<string, string> headers = null, RequestLogLevel requestLogLevel = RequestLogLevel.Full)
        { 
#pragma warning disable CS0612 // Type or member is obsolete
			// The obsolete-warning suppression above has no matching restore, so it covers the
			// rest of the file, including the WWW use in PostString.
			if (requestLogLevel == RequestLogLevel.Full || requestLogLevel == RequestLogLevel.Url)
            {
                SPLogger.LogDebug("Get: " + url, VerboseLoggingFlags.Network);
            }
            // A null post body makes WWW issue a GET with the given headers.
            return new WWW(url, null, headers);
        }

        /// <summary>
        /// Send modes gzip the request body and set Content-Encoding; receive modes ask for gzip
        /// through Accept-Encoding.
        /// </summary>
        public enum RequestCompressionMode
        {
            None,
            GzipSend,
            GzipReceive,
            GzipSendAndReceive
        }

        public static WWW PostString(string url, string postData, RequestCompressionMode requestCompressionMode = RequestCompressionMode.None, Dictionary<string, string> additionalHeaders = null, string contentType = "application/json", RequestLogLevel requestLogLevel = RequestLogLevel.Full)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers["Content-Type"] = contentType;
            // Accept-Encoding starts empty and is replaced with gzip only in receive modes.
            headers["Accept-Encoding"] = string.Empty;
            if ((requestCompressionMode == RequestCompressionMode.GzipSend) || (requestCompressionMode == RequestCompressionMode.GzipSendAndReceive))
            {
                headers["Content-Encoding"] = "gzip";
            }
            if ((requestCompressionMode == RequestCompressionMode.GzipReceive) || (requestCompressionMode == RequestCompressionMode.GzipSendAndReceive))
            {
                headers["Accept-Encoding"] = "gzip";
            }
            if (additionalHeaders != null)
            {
                foreach (KeyValuePair<string, string> additionalHeader in additionalHeaders)
                {
                    // Add throws ArgumentException if an additional header repeats a key already
                    // set above.
                    headers.Add(additionalHeader.Key, additionalHeader.Value);
                }
            }

            // Full logs the URL and body, Url logs only the URL, and other levels log nothing.
            if (requestLogLevel == RequestLogLevel.Full)
            {
                SPLogger.LogDebug("Post: " + url + "\r\n" + postData, VerboseLoggingFlags.Network);
            }
            else if(requestLogLevel == RequestLogLevel.Url)
            {
                SPLogger.LogDebug("Post: " + url, VerboseLoggingFlags.Network);
            }
            // Uses the same send-mode test as the header, so the body is compressed exactly when
            // Content-Encoding says gzip.
            bool gzip = (requestCompressionMode == RequestCompressionMode.GzipSend || requestCompressionMode == RequestCompressionMode.GzipSendAndReceive);
            return new WWW(url, GetBytes(postData, gzip), headers);
        }

        public static WWW Post<T>(string url, T dto, RequestCompressionMode requestCompressionMode = RequestCompressionMode.None, Dictionary<string, string> additionalHeaders = null, string contentType = "application/json", RequestLogLevel requestLogLevel = RequestLogLevel.Full)
        {
            // Serializes the DTO with the SDK's Json helper and sends it through PostString with
            // all options unchanged.
            return PostString(url, Json.SerializeObject(dto), requestCompressionMode, additionalHeaders, contentType, requestLogLevel);
        }

        /// <summary>
        /// The gzip path compresses the string via ZipUtil; otherwise the body is plain UTF-8
        /// bytes.
        /// </summary>
        private static byte[] GetBytes(string str, bool gzip)
        {
            if (gzip)
            {
                return ZipUtil.GzipCompress(str);
            }
            else
            return Encoding.UTF8.GetBytes(str);
        }

        /// <summary>
        /// Takes already-encoded credentials and returns a new one-entry dictionary that PostString
        /// accepts as additionalHeaders.
        /// </summary>
        public static Dictionary<string, string> GetBasicAuthHeader(string base64String)
        {
            var authenticationValue = "Basic " + base64String;
            var authorizationHeader = "Authorization";
            var credentialHeader = new Dictionary<string, string>();
            credentialHeader.Add(authorizationHeader, authenticationValue);
            return credentialHeader;
        }

        public static Dictionary<string, string> GetBasicAuthHeader(string username, string password)
        {
            // Joins as username:password before Base64, so "user" and "pass" give dXNlcjpwYXNz;
            // Encoding.ASCII turns non-ASCII characters into '?'.
            string base64String = Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password));
            return GetBasicAuthHeader(base64String);
        }

        public static string StripSpecialCharacters(string input)
        {
            // Each slash, dot and space becomes an underscore: "v1.2 beta/x" gives "v1_2_beta_x".
            // A null input throws on Replace.
            var charactersToStrip = new[] { "/", ".", " " };
            var output = input;

            foreach (var charToStrip in charactersToStrip)
            {
                output = output.Replace(charToStrip, "_");
            }
            
            return output;
        }
        
        /// <summary>
        /// An empty string stands in for a null wwwError in the message.
        /// </summary>
        private static API.DataTypes.Error UnreadableError(string wwwError)
        {
            return new API.DataTypes.Error(API.ErrorCodes.unreadable_error, "Failed to parse error from response: " + (wwwError ?? ""));
        }

        /// <summary>
        /// Any parse exception or null result falls back to an unreadable_error Error with the WWW
        /// error text. This overload does not check whether the request failed.
        /// </summary>
        public static API.DataTypes.Error GetErrorFromResponse(WWW www)
        {
            try
            {
                var errorResponse = Json.DeserializeObject<ErrorResponse>(www.text);
                if (errorResponse != null)
                {
                    return new Error(errorResponse.errorCode, errorResponse.message);
                }
                else
                {
                    return UnreadableError(www.error);
                }
            }
            catch
            {
                return UnreadableError(www.error);
            }
        }
        
        
        public static API.DataTypes.Error GetErrorFromResponse(WwwResponse wwwResponse)
        {
            // Returns null when HasError is false; a timeout is reported as Error.Timeout before
            // the body is parsed.
            if (!wwwResponse.HasError())
            {
                return null;
            }
            try
            {
                if (wwwResponse.timeout)
                {
                    return Error.Timeout();
                }
                // A body that fails to parse, or parses to null, falls back to unreadable_error
                // with the error text.
                var errorResponse = Json.DeserializeObject<ErrorResponse>(wwwResponse.body);
                if (errorResponse != null)
                {
                    return new Error(errorResponse.errorCode, errorResponse.message);
                }
                else{
                    return UnreadableError(wwwResponse.error);
                }
            }
            catch
            {
                return UnreadableError(wwwResponse.error);
            }
        }
    }
}
