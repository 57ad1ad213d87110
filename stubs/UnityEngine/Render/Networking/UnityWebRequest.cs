// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// An HTTP request sent for real through one shared HttpClient. The transfer runs as a task;
    /// its outcome is published on the main thread at the start of a frame, as the engine does.
    /// The env setting UNITY_URL_MAP ("https://a=http://b;https://c=http://d") rewrites URL
    /// prefixes before sending.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        /// <summary>How a request ended.</summary>
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            /// <summary>
            /// This stub never sets DataProcessingError; in Unity that result comes when the
            /// download handler fails to process the received data.
            /// </summary>
            DataProcessingError
        }

        private static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private static readonly List<UnityWebRequest> s_InFlight = new List<UnityWebRequest>();
        private static bool s_Hooked;

        private readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private CancellationTokenSource m_Cancel;
        private Task<Outcome> m_Task;
        private UnityWebRequestAsyncOperation m_Operation;
        private bool m_Aborted;
        private bool m_Disposed;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }

        public string method { get; set; }

        /// <summary>Seconds before the request gives up; 0 means no limit.</summary>
        public int timeout { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public Result result { get; private set; }

        /// <summary>The HTTP status, or 0 when no answer arrived.</summary>
        public long responseCode { get; private set; }

        public string error { get; private set; }

        public bool isDone { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, "DELETE");
        }

        /// <summary>Form-style escaping: spaces become '+', other reserved bytes %XX.</summary>
        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        public void SetRequestHeader(string name, string value)
        {
            m_RequestHeaders[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent.");
            }
            m_Operation = new UnityWebRequestAsyncOperation(this);
            result = Result.InProgress;
            m_Cancel = new CancellationTokenSource();
            if (timeout > 0)
            {
                m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            }
            HttpRequestMessage message = BuildMessage();
            m_Task = Transfer(message, m_Cancel.Token);
            lock (s_InFlight)
            {
                s_InFlight.Add(this);
                if (!s_Hooked)
                {
                    s_Hooked = true;
                    PlayerLoopDriver.BeforeUpdate += PublishFinished;
                }
            }
            return m_Operation;
        }

        /// <summary>Stops the transfer; the request ends as a connection error.</summary>
        public void Abort()
        {
            if (m_Cancel != null && !isDone)
            {
                m_Aborted = true;
                m_Cancel.Cancel();
            }
        }

        public void Dispose()
        {
            m_Disposed = true;
            Abort();
            if (uploadHandler != null)
            {
                uploadHandler.Dispose();
            }
            if (downloadHandler != null)
            {
                downloadHandler.Dispose();
            }
        }

        internal static string MapUrl(string original)
        {
            string map = Environment.GetEnvironmentVariable("UNITY_URL_MAP");
            if (string.IsNullOrEmpty(map) || original == null)
            {
                return original;
            }
            foreach (string entry in map.Split(';'))
            {
                int split = entry.IndexOf('=');
                if (split <= 0)
                {
                    continue;
                }
                string prefix = entry.Substring(0, split).Trim();
                if (original.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return entry.Substring(split + 1).Trim() + original.Substring(prefix.Length);
                }
            }
            return original;
        }

        private HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(method), MapUrl(url));
            string contentType = null;
            foreach (KeyValuePair<string, string> header in m_RequestHeaders)
            {
                if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    contentType = header.Value;
                }
                else
                {
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            if (uploadHandler != null)
            {
                var content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                string type = contentType ?? uploadHandler.contentType ?? "application/octet-stream";
                content.Headers.TryAddWithoutValidation("Content-Type", type);
                message.Content = content;
            }
            return message;
        }

        private static async Task<Outcome> Transfer(HttpRequestMessage message, CancellationToken token)
        {
            var outcome = new Outcome();
            try
            {
                using (message)
                using (HttpResponseMessage response = await s_Client.SendAsync(message, token).ConfigureAwait(false))
                {
                    outcome.Status = (long)response.StatusCode;
                    outcome.Reason = response.ReasonPhrase;
                    outcome.Body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    token.ThrowIfCancellationRequested();
                }
            }
            catch (OperationCanceledException)
            {
                outcome.Cancelled = true;
            }
            catch (Exception exception)
            {
                outcome.Status = 0;
                // Unity's connection errors carry its own fixed texts, such as "Cannot resolve
                // destination host". This stub instead reports the .NET exception's message,
                // taking the inner exception's message when there is one.
                outcome.Failure = exception.InnerException != null ? exception.InnerException.Message : exception.Message;
            }
            return outcome;
        }

        /// <summary>Runs on the main thread each frame: finishes the requests whose transfer ended.</summary>
        private static void PublishFinished()
        {
            List<UnityWebRequest> finished = null;
            lock (s_InFlight)
            {
                for (int i = s_InFlight.Count - 1; i >= 0; i--)
                {
                    if (s_InFlight[i].m_Task.IsCompleted)
                    {
                        if (finished == null)
                        {
                            finished = new List<UnityWebRequest>();
                        }
                        finished.Insert(0, s_InFlight[i]);
                        s_InFlight.RemoveAt(i);
                    }
                }
            }
            if (finished == null)
            {
                return;
            }
            foreach (UnityWebRequest request in finished)
            {
                request.Finish(request.m_Task.Result);
            }
        }

        private void Finish(Outcome outcome)
        {
            if (outcome.Cancelled)
            {
                responseCode = 0;
                result = Result.ConnectionError;
                error = m_Aborted ? "Request aborted" : "Request timeout";
            }
            else if (outcome.Failure != null)
            {
                responseCode = 0;
                result = Result.ConnectionError;
                error = outcome.Failure;
            }
            else
            {
                responseCode = outcome.Status;
                if (downloadHandler != null && !m_Disposed)
                {
                    downloadHandler.Receive(outcome.Body);
                }
                if (outcome.Status >= 400)
                {
                    result = Result.ProtocolError;
                    error = "HTTP/1.1 " + outcome.Status + " " + outcome.Reason;
                }
                else
                {
                    result = Result.Success;
                }
            }
            isDone = true;
            m_Cancel.Dispose();
            m_Operation.Finish();
        }

        /// <summary>What the transfer task hands back to the main thread.</summary>
        private sealed class Outcome
        {
            public long Status;
            public string Reason;
            public byte[] Body;
            public bool Cancelled;
            public string Failure;
        }
    }
}
