// Stand-in for the Unity engine: WWW does a real HTTP GET or POST with HttpClient, or reads a
// file:// URL from disk. Automatic decompression is off, so gzip bytes reach the caller as sent.
// The environment's HTTP proxy (HttpClient.DefaultProxy) applies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        /// <summary>
        /// Requests in this stub give up after five minutes, and the timeout exception's message
        /// becomes error; Unity's WWW sets no timeout of its own.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient(new HttpClientHandler
        {
            AutomaticDecompression = DecompressionMethods.None,
            UseProxy = true
        }) { Timeout = TimeSpan.FromMinutes(5) };

        private readonly Task task;
        private string errorText;
        private byte[] body = new byte[0];
        private Dictionary<string, string> headers = new Dictionary<string, string>();

        public WWW(string url) : this(url, null, null)
        {
        }

        /// <summary>
        /// A POST when postData is given, otherwise a GET.
        /// </summary>
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            task = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)
                ? Task.Run(() => ReadFile(new Uri(url).LocalPath))
                : Send(postData, headers);
        }

        public string url { get; private set; }

        public bool isDone
        {
            get { return task.IsCompleted; }
        }

        /// <summary>
        /// Null on success; "404 Not Found" style for an answer that is not 2xx, whose body is
        /// still in text and bytes.
        /// </summary>
        public string error
        {
            get { return isDone ? errorText : null; }
        }

        public byte[] bytes
        {
            get { return isDone ? body : new byte[0]; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        public Dictionary<string, string> responseHeaders
        {
            // In this stub the dictionary holds only the response and content headers; Unity's WWW
            // also adds a STATUS entry holding the HTTP status line.
            get { return isDone ? headers : new Dictionary<string, string>(); }
        }

        private void ReadFile(string path)
        {
            try
            {
                body = System.IO.File.ReadAllBytes(path);
            }
            catch (IOException e)
            {
                errorText = "Couldn't open file " + path + ": " + e.Message;
            }
        }

        private async Task Send(byte[] postData, Dictionary<string, string> requestHeaders)
        {
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                }
                if (requestHeaders != null)
                {
                    foreach (var header in requestHeaders)
                    {
                        if (string.IsNullOrEmpty(header.Value))
                        {
                            continue;
                        }
                        if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                        {
                            request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                }
                using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
                {
                    var received = new Dictionary<string, string>();
                    foreach (var header in response.Headers)
                    {
                        received[header.Key] = string.Join(", ", header.Value);
                    }
                    foreach (var header in response.Content.Headers)
                    {
                        received[header.Key] = string.Join(", ", header.Value);
                    }
                    headers = received;
                    body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                errorText = e.Message;
            }
        }
    }
}
