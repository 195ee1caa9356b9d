/*
 * Runs HTTP requests through Unity's WWW class on a coroutine and delivers one WwwResponse per
 * request, bounded by a timeout. Each public Get and Post variant builds a WWW through
 * WwwWebHelper. CallWwwWithTimeout then starts GetWwwResponseWithTimeout, which polls the request
 * about every 16 ms until it finishes or the time limit passes. Finished responses are gunzipped
 * when both the bytes and the content-encoding header indicate gzip. The wrappers log the reply
 * and adapt it to the caller's callback shape: a raw body string, an object deserialized from
 * JSON, or only an Error. A WwwRequest handle, when requested, lets the caller force the timeout
 * path early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Sytebex.ClientSdk.Web.DTO;
using Sytebex.Core.Extensions;
using Sytebex.Core.Utils;
using Sytebex.source.Core.Zip;
using Sytebex.UnityCommon;
using Sytebex.UnityCommon.Json;
using Sytebex.UnityCommon.Logging;
using UnityEngine;

namespace Sytebex.ClientSdk.Web
{
    public class WebSender
    {
        /// <summary>
        /// Used whenever timeoutMs is omitted; GetRawResponse and both Get variants take no timeout
        /// parameter, so they always wait this long.
        /// </summary>
        private const int defaultTimeoutMillis = 8000;

        /// <summary>
        /// Returned only when createWwwRequest is true. Setting forceTimeout makes the polling
        /// coroutine report a timeout at its next check, even if the download has just finished.
        /// </summary>
        public class WwwRequest
        {
            public bool forceTimeout;
        }

        public delegate void WwwResponseCompleted(WwwResponse wwwResponse);

        /// <summary>
        /// Polling interval in seconds, about one frame at 60 frames per second.
        /// </summary>
        public const float aFrame = 0.016f;

        public delegate void TimeoutDelegate();

        private readonly ICoroutineStarter coroutineStarter;

        public WebSender(ICoroutineStarter coroutineStarter)
        {
            this.coroutineStarter = coroutineStarter;
        }

        /// <summary>
        /// Returns null unless createWwwRequest is true. The work runs on a child coroutine from
        /// coroutineStarter, so this returns at once, and wwwResponseCallback fires later a single
        /// time, with either the result or a timeout response.
        /// </summary>
        public WwwRequest CallWwwWithTimeout(WWW www, WwwResponseCompleted wwwResponseCallback,
            int timeoutMs = defaultTimeoutMillis, bool logTimeouts = true, bool createWwwRequest = false)
        {
            WwwRequest wwwRequest = null;
            if (createWwwRequest)
            {
                wwwRequest = new WwwRequest();
            }

            coroutineStarter.StartChildCoroutine(GetWwwResponseWithTimeout(www, wwwResponseCallback, timeoutMs,
                logTimeouts, wwwRequest));
            return wwwRequest;
        }

        /// <summary>
        /// On success the body string is passed on unparsed. On error or timeout the caller gets a
        /// null body and the Error that GetErrorFromResponse derives from the response.
        /// </summary>
        public void GetRawResponse(string url, RawWebCallback callback = null,
            Dictionary<string, string> additionalHeaders = null, bool truncateVerboseLog = false,
            RequestLogLevel requestLogLevel = RequestLogLevel.Full,
            ResponseLogLevel responseLogLevel = ResponseLogLevel.Full)
        {
            var www = WwwWebHelper.Get(url, additionalHeaders, requestLogLevel);

            CallWwwWithTimeout(www, wwwResponse =>
            {
                WwwWebHelper.LogResponse(wwwResponse, responseLogLevel, truncateVerboseLog);
                if (DelegateHelper.IsValidCallback(callback))
                {
                    if (!wwwResponse.HasError())
                    {
                        callback(wwwResponse.body, null);
                    }
                    else
                    {
                        callback(null, WwwWebHelper.GetErrorFromResponse(wwwResponse));
                    }
                }
            });
        }

        /// <summary>
        /// Reports only success or failure; the body is logged and then dropped.
        /// </summary>
        public void Get(string url, WebCallback callback = null, Dictionary<string, string> additionalHeaders = null,
            bool truncateVerboseLog = false, RequestLogLevel requestLogLevel = RequestLogLevel.Full,
            ResponseLogLevel responseLogLevel = ResponseLogLevel.Full)
        {
            var www = WwwWebHelper.Get(url, additionalHeaders, requestLogLevel);

            CallWwwWithTimeout(www, wwwResponse =>
            {
                WwwWebHelper.LogResponse(wwwResponse, responseLogLevel, truncateVerboseLog);
                if (DelegateHelper.IsValidCallback(callback))
                {
                    if (!wwwResponse.HasError())
                    {
                        callback(null);
                    }
                    else
                    {
                        callback(WwwWebHelper.GetErrorFromResponse(wwwResponse));
                    }
                }
            });
        }

        /// <summary>
        /// On success the body is deserialized as T with the JSON helper; on failure the caller
        /// gets null and the Error.
        /// </summary>
        public void Get<T>(string url, WebCallback<T> callback = null, Dictionary<string, string> additionalHeaders = null,
            bool truncateVerboseLog = false, RequestLogLevel requestLogLevel = RequestLogLevel.Full, 
            ResponseLogLevel responseLogLevel = ResponseLogLevel.Full)
            where T : class
        {
            var www = WwwWebHelper.Get(url, additionalHeaders, requestLogLevel);

            CallWwwWithTimeout(www, wwwResponse =>
            {
                WwwWebHelper.LogResponse(wwwResponse, responseLogLevel, truncateVerboseLog);
                if (DelegateHelper.IsValidCallback(callback))
                {
                    if (!wwwResponse.HasError())
                    {
                        callback(Json.DeserializeObject<T>(wwwResponse.body), null);
                    }
                    else
                    {
                        callback(null, WwwWebHelper.GetErrorFromResponse(wwwResponse));
                    }
                }
            });
        }

        /// <summary>
        /// The callback receives whatever GetErrorFromResponse derives from the response, in every
        /// case, and never the body. The returned handle comes from CallWwwWithTimeout and is null
        /// unless createWwwRequest is set.
        /// </summary>
        public WwwRequest Post(string url, string postData, WebCallback callback = null,
            int timeoutMs = defaultTimeoutMillis, Dictionary<string, string> additionalHeaders = null,
            string contentType = "application/json", bool truncateVerboseLog = false,
            RequestLogLevel requestLogLevel = RequestLogLevel.Full,
            ResponseLogLevel responseLogLevel = ResponseLogLevel.Full, 
            WwwWebHelper.RequestCompressionMode requestCompressionMode = WwwWebHelper.RequestCompressionMode.None,
            bool logTimeouts = true, bool createWwwRequest = false)
        {
            var www = WwwWebHelper.PostString(url, postData, requestCompressionMode, additionalHeaders, contentType,
                requestLogLevel);

            return CallWwwWithTimeout(www, wwwResponse =>
            {
                WwwWebHelper.LogResponse(wwwResponse, responseLogLevel, truncateVerboseLog);
                if (DelegateHelper.IsValidCallback(callback))
                {
                    callback(WwwWebHelper.GetErrorFromResponse(wwwResponse));
                }
            }, timeoutMs, logTimeouts, createWwwRequest);
        }

        /// <summary>
        /// Typed POST: the body is built by PostString with the chosen compression, headers and
        /// content type, and the reply is handled as in Get&lt;T&gt;.
        /// </summary>
        public WwwRequest Post<T>(string url, string postData, WebCallback<T> callback,
            int timeoutMs = defaultTimeoutMillis, Dictionary<string, string> additionalHeaders = null,
            string contentType = "application/json", bool truncateVerboseLog = false,
            RequestLogLevel requestLogLevel = RequestLogLevel.Full,
            ResponseLogLevel responseLogLevel = ResponseLogLevel.Full,
            WwwWebHelper.RequestCompressionMode requestCompressionMode = WwwWebHelper.RequestCompressionMode.None,
            bool logTimeouts = true, bool createWwwRequest = false)
            where T : class
        {
            var www = WwwWebHelper.PostString(url, postData, requestCompressionMode, additionalHeaders, contentType,
                requestLogLevel);

            return CallWwwWithTimeout(www, wwwResponse =>
            {
                WwwWebHelper.LogResponse(wwwResponse, responseLogLevel, truncateVerboseLog);
                if (DelegateHelper.IsValidCallback(callback))
                {
                    if (!wwwResponse.HasError())
                    {
                        callback(Json.DeserializeObject<T>(wwwResponse.body), null);
                    }
                    else
                    {
                        callback(null, WwwWebHelper.GetErrorFromResponse(wwwResponse));
                    }
                }
            }, timeoutMs, logTimeouts, createWwwRequest);
        }

        /// <summary>
        /// POST whose reply body is handed over as a raw string; PlayerEventSender sends through
        /// this and parses the event result itself.
        /// </summary>
        public WwwRequest PostRawResponse(string url, string postData, RawWebCallback callback,
            int timeoutMs = defaultTimeoutMillis, Dictionary<string, string> additionalHeaders = null,
            string contentType = "application/json", bool truncateVerboseLog = false,
            RequestLogLevel requestLogLevel = RequestLogLevel.Full, 
            ResponseLogLevel responseLogLevel = ResponseLogLevel.Full, 
            WwwWebHelper.RequestCompressionMode requestCompressionMode = WwwWebHelper.RequestCompressionMode.None,
            bool logTimeouts = true, bool createWwwRequest = false)
        {
            var www = WwwWebHelper.PostString(url, postData, requestCompressionMode, additionalHeaders, contentType,
                requestLogLevel);

            return CallWwwWithTimeout(www, wwwResponse =>
            {
                WwwWebHelper.LogResponse(wwwResponse, responseLogLevel, truncateVerboseLog);
                if (DelegateHelper.IsValidCallback(callback))
                {
                    if (!wwwResponse.HasError())
                    {
                        callback(wwwResponse.body, null);
                    }
                    else
                    {
                        callback(null, WwwWebHelper.GetErrorFromResponse(wwwResponse));
                    }
                }
            }, timeoutMs, logTimeouts, createWwwRequest);
        }

        private IEnumerator GetWwwResponseWithTimeout(WWW www, WwwResponseCompleted wwwResponseCallback, int timeoutMs,
            bool logTimeouts, WwwRequest wwwRequest)
        {
            var entryTime = DateTime.Now;
            while (!www.isDone)
            {
                if (Timeout(www, wwwResponseCallback, timeoutMs, entryTime, logTimeouts,
                    wwwRequest != null && wwwRequest.forceTimeout))
                {
                    yield break;
                }

                yield return new WaitForSeconds(aFrame);
            }

            if (Timeout(www, wwwResponseCallback, timeoutMs, entryTime, logTimeouts,
                wwwRequest != null && wwwRequest.forceTimeout))
            {
                yield break;
            }

            if (www.error == null)
            {
                var gzippedResponse = IsGzippedResponse(www);
                if (gzippedResponse)
                {
                    wwwResponseCallback(new WwwResponse
                    {
                        body = ZipUtil.GzipDecompress(www.bytes),
                        url = www.url
                    });
                }
                else
                {
                    wwwResponseCallback(new WwwResponse
                    {
                        body = www.text,
                        url = www.url
                    });
                }
            }
            else
            {
                var gzippedResponse = IsGzippedResponse(www);

                if (gzippedResponse)
                {
                    wwwResponseCallback(new WwwResponse
                    {
                        error = www.error,
                        body = ZipUtil.GzipDecompress(www.bytes),
                        url = www.url
                    });
                }
                else
                {
                    wwwResponseCallback(new WwwResponse
                    {
                        error = www.error,
                        body = www.text,
                        url = www.url
                    });
                }
            }
        }

        /// <summary>
        /// Needs headers to be present, bytes that ZipUtil judges to look like gzip, and a
        /// content-encoding header equal to "gzip", with names and values compared after
        /// lower-casing. A gzip-looking body without the header, or the header over a plain body,
        /// is treated as ordinary text, so decompression is only attempted when both signals agree.
        /// </summary>
        private static bool IsGzippedResponse(WWW www)
        {
            if (www.responseHeaders == null)
            {
                return false;
            }
        
            if (ZipUtil.SeemsToBeGzipContent(www.bytes))
            {
                foreach (var header in www.responseHeaders)
                {
                    if (header.Key.ToLower() == "content-encoding")
                    {
                        if (header.Value.ToLower() == "gzip")
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when forceTimout is set or more than timeoutMs milliseconds have passed
        /// since entryTime. For example, with entry time t and 8000, it returns true once now is
        /// later than t plus 8 s. Before returning true it invokes the callback with a response
        /// that carries only the url and the timeout flag, so the caller must stop right after a
        /// true result to avoid a second callback.
        /// </summary>
        private static bool Timeout(WWW www, WwwResponseCompleted wwwResponseCallback, int timeoutMs,
            DateTime entryTime,
            bool logTimeouts, bool forceTimout)
        {
            if (forceTimout || entryTime.AddMilliseconds(timeoutMs) < DateTime.Now)
            {
                if (logTimeouts)
                {
                    SPLogger.LogWarning("Request towards " + www.url + " timeout after " + timeoutMs + " milliseconds.");
                }

                wwwResponseCallback(new WwwResponse
                {
                    timeout = true,
                    url = www.url
                });
                return true;
            }

            return false;
        }
    }
}
