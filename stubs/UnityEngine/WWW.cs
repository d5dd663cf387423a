// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// A real HTTP request (a POST of postData), to this machine only: any other host ends at
    /// once with an error.
    /// </summary>
    public class WWW : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();

        private readonly Task<string> request;

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !uri.IsLoopback)
            {
                this.request = Task.FromException<string>(new InvalidOperationException("not a request to this machine: " + url));
                return;
            }
            HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, uri);
            message.Content = new ByteArrayContent(postData);
            message.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            this.request = Send(message);
        }

        private static async Task<string> Send(HttpRequestMessage message)
        {
            using (HttpResponseMessage response = await client.SendAsync(message).ConfigureAwait(false))
            {
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException((int)response.StatusCode + " " + response.ReasonPhrase);
                }
                return body;
            }
        }

        /// <summary>
        /// The frame clock here is not real time (frames run as fast as they can), so the first poll
        /// gives the request the real time it needs, up to 10 s, and the reply is in by the next frame.
        /// </summary>
        public bool isDone
        {
            get
            {
                ((IAsyncResult)this.request).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10));
                return this.request.IsCompleted;
            }
        }

        /// <summary>Null on success, else what went wrong (only once done).</summary>
        public string error
        {
            get { return this.request.IsFaulted ? this.request.Exception.InnerException.Message : null; }
        }

        public string text
        {
            get { return this.request.Status == TaskStatus.RanToCompletion ? this.request.Result : string.Empty; }
        }

        public void Dispose()
        {
        }

        /// <summary>The text escaped for a URL as Unity does it: a space becomes '+', other reserved characters %xx.</summary>
        public static string EscapeURL(string s)
        {
            return System.Web.HttpUtility.UrlEncode(s);
        }
    }
}
