// Stand-in for UnityWebRequest (engine core): real; SendWebRequest sends the request over HttpClient in the background, and isDone, result, responseCode, error and the download handler tell how it went.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        private static readonly HttpClient s_Client = new HttpClient();

        private volatile bool m_IsDone;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone => m_IsDone;
        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isHttpError => result == Result.ProtocolError;
        public bool isNetworkError => result == Result.ConnectionError;

        /// <summary>
        /// Unlike Unity, which throws when a request is sent a second time, each call here starts
        /// another send on the same object.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Task.Run(SendAsync);
            return new UnityWebRequestAsyncOperation(this);
        }

        private async Task SendAsync()
        {
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(method), url);
                using HttpResponseMessage response = await s_Client.SendAsync(message);
                responseCode = (long)response.StatusCode;
                byte[] body = await response.Content.ReadAsByteArrayAsync();
                if (downloadHandler != null) downloadHandler.m_Data = body;
                if (response.IsSuccessStatusCode)
                    result = Result.Success;
                else
                {
                    result = Result.ProtocolError;
                    error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                }
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e is HttpRequestException h && h.InnerException != null ? h.InnerException.Message : e.Message;
            }
            m_IsDone = true;
        }

        public void Dispose() => downloadHandler?.Dispose();
    }
}
