// Stand-in for Unity's UnityWebRequest (UnityEngine.Networking): real HTTP through System.Net.Http, finished when the frame loop polls it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking {
    public partial class UnityWebRequest : IDisposable {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        static readonly HttpClient s_client = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = true, MaxAutomaticRedirections = 32 }) {
            Timeout = Timeout.InfiniteTimeSpan,
        };

        readonly Dictionary<string, string> m_requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> m_responseHeaders;
        Task<Response> m_task;
        CancellationTokenSource m_cts;
        UnityWebRequestAsyncOperation m_operation;
        bool m_done;
        bool m_disposed;
        volatile bool m_aborted;
        int m_sentFrame;
        bool m_waited;
        bool m_sentBetweenFrames;
        string m_method = kHttpVerbGET;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { this.uri = uri; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(Uri uri, string method) { this.uri = uri; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public Uri uri { get => url == null ? null : new Uri(url, UriKind.RelativeOrAbsolute); set => url = value?.OriginalString; }
        public string method {
            get => m_method;
            set {
                if (string.IsNullOrEmpty(value)) throw new ArgumentException("Cannot set a UnityWebRequest's method to an empty or null string");
                m_method = value.ToUpperInvariant();
            }
        }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public int timeout { get; set; }
        /// <summary>
        /// Only stored: redirects always follow the shared client's fixed limit of 32 whatever this
        /// holds, while Unity applies it per request and follows no redirect at 0.
        /// </summary>
        public int redirectLimit { get; set; } = 32;
        /// <summary>
        /// Only stored: no Expect: 100-continue header is added from it, while Unity sends that
        /// header while this is true.
        /// </summary>
        public bool useHttpContinue { get; set; } = true;

        public bool isDone { get { Poll(); return m_done; } }
        public Result result { get { Poll(); return m_result; } }
        public string error { get { Poll(); return m_error; } }
        public long responseCode { get { Poll(); return m_responseCode; } }
        /// <summary>
        /// Both progress values only go from -1 before sending to 0 in flight and 1 when done;
        /// Unity reports the fraction transferred in between.
        /// </summary>
        public float downloadProgress { get { Poll(); return m_task == null ? -1f : m_done ? 1f : 0f; } }
        public float uploadProgress { get { Poll(); return m_task == null ? -1f : m_done ? 1f : 0f; } }
        /// <summary>
        /// Set only when the finished response is taken over, and left at 0 on connection errors,
        /// while Unity counts bytes as they arrive.
        /// </summary>
        public ulong downloadedBytes { get { Poll(); return m_downloadedBytes; } }
        public ulong uploadedBytes { get { Poll(); return m_done && uploadHandler?.data != null ? (ulong)uploadHandler.data.Length : 0UL; } }
        Result m_result = Result.InProgress;
        string m_error;
        long m_responseCode;
        ulong m_downloadedBytes;

        public void SetRequestHeader(string name, string value) {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a Request header with a null");
            if (m_task != null) throw new InvalidOperationException("UnityWebRequest has already been sent and its request headers cannot be altered");
            m_requestHeaders[name] = value;
        }
        public string GetRequestHeader(string name) => m_requestHeaders.TryGetValue(name, out string v) ? v : null;
        public string GetResponseHeader(string name) {
            Poll();
            return m_responseHeaders != null && m_responseHeaders.TryGetValue(name, out string v) ? v : null;
        }
        public Dictionary<string, string> GetResponseHeaders() {
            Poll();
            return m_responseHeaders == null ? null : new Dictionary<string, string>(m_responseHeaders);
        }

        // ---- sending ----

        class Response {
            public long code;
            public byte[] body;
            public Dictionary<string, string> headers;
            public string error;
            public string reasonPhrase;
            public string version;
        }

        public UnityWebRequestAsyncOperation SendWebRequest() {
            if (m_disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
            if (m_task != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            m_operation = new UnityWebRequestAsyncOperation(this);
            m_sentFrame = EngineHost.InFrame ? Time.frameCount : Time.frameCount - 1;   // sent between frames: as in the last one
            m_sentBetweenFrames = !EngineHost.InFrame;
            m_cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            HttpRequestMessage message;
            try {
                message = BuildMessage();
            } catch (Exception e) {
                m_task = Task.FromResult(new Response { error = e is UriFormatException ? "Malformed URL" : e.Message });
                return m_operation;
            }
            Interlocked.Increment(ref s_inFlight);
            m_task = Run(message, m_cts.Token, this);
            return m_operation;
        }

        HttpRequestMessage BuildMessage() {
            var message = new HttpRequestMessage(new HttpMethod(m_method), new Uri(url, UriKind.Absolute));
            byte[] body = uploadHandler?.data;
            string contentType = null;
            if (body != null) {
                message.Content = new ByteArrayContent(body);
                contentType = uploadHandler.contentType ?? "application/octet-stream";
            }
            foreach (var kv in m_requestHeaders) {
                if (string.Equals(kv.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) {
                    contentType = kv.Value;
                } else if (!message.Headers.TryAddWithoutValidation(kv.Key, kv.Value)) {
                    message.Content?.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                }
            }
            if (message.Content != null && contentType != null) {
                message.Content.Headers.Remove("Content-Type");
                message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            }
            return message;
        }

        static async Task<Response> Run(HttpRequestMessage message, CancellationToken token, UnityWebRequest owner) {
            var r = new Response();
            try {
                using (message)
                using (HttpResponseMessage resp = await s_client.SendAsync(message, HttpCompletionOption.ResponseContentRead, token).ConfigureAwait(false)) {
                    r.code = (long)resp.StatusCode;
                    r.reasonPhrase = resp.ReasonPhrase;
                    r.version = resp.Version.ToString();
                    r.body = await resp.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                    r.headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in resp.Headers) r.headers[h.Key] = string.Join(", ", h.Value);
                    foreach (var h in resp.Content.Headers) r.headers[h.Key] = string.Join(", ", h.Value);
                }
            } catch (OperationCanceledException) {
                r.code = 0;
                r.error = owner.m_aborted ? "Request aborted" : "Request timeout";
            } catch (HttpRequestException e) {
                r.code = 0;
                r.error = e.InnerException is System.Net.Sockets.SocketException se && se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound
                    ? "Cannot resolve destination host" : "Cannot connect to destination host";
            } catch (Exception e) {
                r.code = 0;
                r.error = e.Message;
            } finally {
                Interlocked.Decrement(ref s_inFlight);
            }
            return r;
        }

        // Takes the finished response over on the polling (main) thread. So that runs repeat, the first poll in a later
        // frame than the send waits (once, up to EngineHost.WebRequestWaitMs) for the response: a request takes one frame.
        void Poll() {
            if (m_done || m_task == null) return;
            if (m_sentBetweenFrames && !EngineHost.InFrame && Time.frameCount == m_sentFrame + 1) return;   // nor before the next frame runs: never inside the call that sent it
            if (!m_task.IsCompleted && !m_waited && Time.frameCount > m_sentFrame && EngineHost.WebRequestWaitMs > 0) {
                m_waited = true;
                try { m_task.Wait(EngineHost.WebRequestWaitMs); } catch (AggregateException) { }
            }
            if (!m_task.IsCompleted || Time.frameCount <= m_sentFrame) return;   // never in the frame of the send, however fast the answer
            Response r = m_task.Result;
            m_done = true;
            m_responseCode = r.code;
            m_responseHeaders = r.headers;
            if (r.error != null) {
                m_result = Result.ConnectionError;
                m_error = r.error;
            } else {
                m_downloadedBytes = (ulong)(r.body?.Length ?? 0);
                if (r.code >= 400) {
                    m_result = Result.ProtocolError;
                    m_error = "HTTP/" + r.version + " " + r.code + " " + r.reasonPhrase;
                } else {
                    m_result = Result.Success;
                }
                if (downloadHandler != null) {
                    string err = downloadHandler.Receive(r.body ?? new byte[0], r.headers != null && r.headers.TryGetValue("Content-Type", out string ct) ? ct : null);
                    if (err != null && m_result == Result.Success) {
                        m_result = Result.DataProcessingError;
                        m_error = err;
                    }
                }
            }
            m_operation?.Complete();
        }

        internal bool PollDone() { Poll(); return m_done; }

        public void Abort() {
            if (m_task != null && !m_task.IsCompleted) {
                m_aborted = true;
                m_cts?.Cancel();
            }
        }

        public void Dispose() {
            if (m_disposed) return;
            m_disposed = true;
            Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }

        // ---- in-flight requests, for the host ----

        static int s_inFlight;
        internal static int InFlight => Volatile.Read(ref s_inFlight);

        // ---- factories ----

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Get(Uri uri) => Get(uri.OriginalString);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Delete(Uri uri) => Delete(uri.OriginalString);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);

        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        public static UnityWebRequest Put(string uri, byte[] bodyData) =>
            new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));

        // As Unity: the string is sent URL-encoded as application/x-www-form-urlencoded.
        public static UnityWebRequest Post(string uri, string postData) {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            byte[] payload = string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData));
            request.uploadHandler = new UploadHandlerRaw(payload) { contentType = "application/x-www-form-urlencoded" };
            return request;
        }
        public static UnityWebRequest Post(string uri, string postData, string contentType) {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType };
            return request;
        }

        // ---- multipart ----

        const string BoundaryChars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        static readonly System.Random s_boundaryRandom = new System.Random();

        public static byte[] GenerateBoundary() {
            byte[] b = new byte[40];
            lock (s_boundaryRandom) {
                for (int i = 0; i < b.Length; i++) b[i] = (byte)BoundaryChars[s_boundaryRandom.Next(BoundaryChars.Length)];
            }
            return b;
        }

        // Each section: CRLF, "--boundary", CRLF, its headers, a blank line, its data. The caller adds the closing "\r\n--boundary--".
        public static byte[] SerializeFormSections(List<IMultipartFormSection> multipartFormSections, byte[] boundary) {
            if (multipartFormSections == null || multipartFormSections.Count == 0) return null;
            string b = Encoding.UTF8.GetString(boundary);
            using (var ms = new MemoryStream()) {
                foreach (IMultipartFormSection section in multipartFormSections) {
                    var head = new StringBuilder();
                    head.Append("\r\n--").Append(b).Append("\r\n");
                    string disposition = "form-data";
                    if (!string.IsNullOrEmpty(section.sectionName)) disposition += "; name=\"" + section.sectionName + "\"";
                    if (!string.IsNullOrEmpty(section.fileName)) disposition += "; filename=\"" + section.fileName + "\"";
                    head.Append("Content-Disposition: ").Append(disposition).Append("\r\n");
                    if (!string.IsNullOrEmpty(section.contentType)) head.Append("Content-Type: ").Append(section.contentType).Append("\r\n");
                    head.Append("\r\n");
                    byte[] hb = Encoding.UTF8.GetBytes(head.ToString());
                    ms.Write(hb, 0, hb.Length);
                    byte[] data = section.sectionData ?? new byte[0];
                    ms.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }
    }

    public partial class UnityWebRequestAsyncOperation : AsyncOperation {
        public UnityWebRequest webRequest { get; internal set; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public override bool isDone => webRequest.PollDone();
        /// <summary>
        /// Jumps straight from 0 to 1 when the request is taken over as done; Unity's operation
        /// reports partial progress while the request runs.
        /// </summary>
        public override float progress { get { return webRequest.PollDone() ? 1f : 0f; } internal set { } }
    }

    public partial interface IMultipartFormSection {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public partial class MultipartFormFileSection : IMultipartFormSection {
        readonly string m_name;
        readonly byte[] m_data;
        readonly string m_fileName;
        readonly string m_contentType;

        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType) {
            if (data == null || data.Length < 1) throw new ArgumentException("Cannot create a multipart form file section without body data");
            m_name = name;
            m_data = data;
            m_fileName = string.IsNullOrEmpty(fileName) ? "file.dat" : fileName;
            m_contentType = string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType;
        }
        public MultipartFormFileSection(byte[] data) : this(null, data, null, null) { }

        public string sectionName => m_name;
        public byte[] sectionData => m_data;
        public string fileName => m_fileName;
        public string contentType => m_contentType;
    }
}
