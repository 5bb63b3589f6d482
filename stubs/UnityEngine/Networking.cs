// Stand-in for UnityEngine.Networking: UnityWebRequest, UploadHandlerRaw, DownloadHandlerBuffer.
// SendWebRequest makes a real HTTP request with HttpClient in the background; the game polls isDone each frame.
// error is null on success, else the failure ("Request timeout", a network error, or the HTTP status line).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public partial class UploadHandler
    {
        internal byte[] m_data;
    }

    public sealed partial class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_data = data; }
    }

    public partial class DownloadHandler
    {
        internal byte[] m_data;

        public byte[] data { get { return m_data; } }
    }

    public sealed partial class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public partial class UnityWebRequest : IDisposable
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly string m_url;
        readonly string m_method;
        readonly Dictionary<string, string> m_requestHeaders = new Dictionary<string, string>();
        Dictionary<string, string> m_responseHeaders;
        CancellationTokenSource m_cancel;
        volatile bool m_done;
        string m_error;

        public UnityWebRequest(string url, string method)
        {
            m_url = url;
            m_method = method;
        }

        // Seconds; 0 means no limit.
        public int timeout { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }

        public bool isDone { get { return m_done; } }
        public string error { get { return m_done ? m_error : null; } }

        public void SetRequestHeader(string name, string value) { m_requestHeaders[name] = value; }

        // Header names are matched without regard to case.
        public string GetResponseHeader(string name)
        {
            if (!m_done || m_responseHeaders == null) return null;
            string value;
            return m_responseHeaders.TryGetValue(name.ToUpperInvariant(), out value) ? value : null;
        }

        /// <summary>
        /// Returns nothing here, while Unity's SendWebRequest returns a
        /// UnityWebRequestAsyncOperation; the end of the request shows only through isDone and
        /// error.
        /// </summary>
        public void SendWebRequest()
        {
            m_cancel = new CancellationTokenSource();
            if (timeout > 0) m_cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            Task.Run(() => Run(m_cancel.Token));
        }

        async Task Run(CancellationToken token)
        {
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(m_method), m_url);
                if (uploadHandler != null && uploadHandler.m_data != null) request.Content = new ByteArrayContent(uploadHandler.m_data);
                foreach (var pair in m_requestHeaders)
                {
                    if (request.Headers.TryAddWithoutValidation(pair.Key, pair.Value)) continue;
                    if (request.Content == null) request.Content = new ByteArrayContent(new byte[0]);
                    request.Content.Headers.Remove(pair.Key);
                    request.Content.Headers.TryAddWithoutValidation(pair.Key, pair.Value);
                }
                using (var response = await s_client.SendAsync(request, token))
                {
                    var body = await response.Content.ReadAsByteArrayAsync(token);
                    var headers = new Dictionary<string, string>();
                    foreach (var h in response.Headers.Concat(response.Content.Headers))
                        headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    m_responseHeaders = headers;
                    if (downloadHandler != null) downloadHandler.m_data = body;
                    if (!response.IsSuccessStatusCode)
                        m_error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (OperationCanceledException)
            {
                m_error = "Request timeout";
            }
            catch (Exception e)
            {
                m_error = e.GetBaseException().Message;
            }
            m_done = true;
        }

        /// <summary>
        /// Only cancels a request that is still running, while Unity's Dispose also frees the
        /// request's native resources.
        /// </summary>
        public void Dispose()
        {
            if (m_cancel != null) m_cancel.Cancel();
        }
    }
}
