// Stand-in for Unity's UnityWebRequest over HttpClient; https://api.game.example is mapped to the URL in GAME_API_URL.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    /// <summary>Yielded by a coroutine, which resumes once the request has finished.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public const string ApiHost = "https://api.game.example";
        /// <summary>
        /// Every request here times out after 30 seconds; Unity's own timeout defaults to zero,
        /// meaning none.
        /// </summary>
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        /// <summary>The code's back-end host, pointed at GAME_API_URL when that is set.</summary>
        public static string MapUrl(string url)
        {
            var target = Environment.GetEnvironmentVariable("GAME_API_URL");
            if (string.IsNullOrEmpty(target) || url == null || !url.StartsWith(ApiHost, StringComparison.OrdinalIgnoreCase)) return url;
            return target.TrimEnd('/') + url.Substring(ApiHost.Length);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            // The request runs on a thread-pool task, so error, the error flags and
            // downloadHandler.data change off the calling thread; isDone is set last, after them.
            Task.Run(async () =>
            {
                try
                {
                    var request = new HttpRequestMessage(new HttpMethod(method ?? "GET"), MapUrl(url));
                    string contentType = uploadHandler?.contentType;
                    if (uploadHandler?.data != null) request.Content = new ByteArrayContent(uploadHandler.data);
                    foreach (var h in headers)
                    {
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                        else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    if (request.Content != null && contentType != null) request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    using (var response = await http.SendAsync(request))
                    {
                        long responseCode = (long)response.StatusCode;
                        var body = await response.Content.ReadAsByteArrayAsync();
                        if (downloadHandler != null) downloadHandler.data = body;
                        if (responseCode >= 400)
                        {
                            isHttpError = true;
                            error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                        }
                    }
                }
                catch (Exception e)
                {
                    isNetworkError = true;
                    error = "Cannot connect to destination host (" + e.GetBaseException().Message + ")";
                }
                op.progress = 1f;
                op.isDone = true;
            });
            return op;
        }

        /// <summary>
        /// Does nothing here; Unity's Dispose frees the request's native resources.
        /// </summary>
        public void Dispose() { }
    }
}
