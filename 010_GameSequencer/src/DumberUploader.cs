/*
 * Sends a block of native memory with an HTTP PUT on a background thread and records the outcome
 * for polling. The constructor wraps the caller's data and starts a thread. That thread sets up
 * the request with a Content-MD5 header, then hands off to RequestCallback to write the body.
 * ResponseCallback turns the server's reply into CompletedSuccessfully, ErrorMessage and finally
 * HasCompleted.
 */
using System.Net;
using System.IO;
using System.Threading;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

/// <summary>
/// No strings attached HttpWebRequest handler, avoiding boehm that pops up in any other scenario.
/// Since it doesn't use IEnumerators/coroutines, it's not easy to cancel like the normal Download class.
/// 
/// requests.put() handles converting Nativearrays to Bytearrays internally, but we're using System.Net library here so needs to be handled
/// </summary>
public static partial class DumberUploader
{
    /// <summary>
    /// The checksum must already be base64 text, because it goes unchanged into the Content-MD5
    /// header.
    /// </summary>
    public static Request S3(string uri, NativeArray<byte> data, string checksum) { return new Request(uri, data, checksum); }

    public partial class Request
    {
        /// <summary>
        /// Size of _buffer, the managed staging area the native bytes pass through on their way
        /// into the request stream.
        /// </summary>
        const int CHUNK_SIZE = 1024;
        readonly System.Threading.Thread _startThread;
        readonly string _uri;
        readonly NativeArray<byte> _data;
        readonly string _base64Checksum;

        HttpWebRequest _request;
        readonly byte[] _buffer = new byte[CHUNK_SIZE];
        public bool HasCompleted { get; private set; }
        public bool CompletedSuccessfully { get; private set; }
        public string ErrorMessage { get; private set; }

        public unsafe Request(string uri, NativeArray<byte> data, string base64Checksum)
        {
            // This builds a second NativeArray over the caller's memory, not a copy. With
            // Allocator.Invalid this wrapper never frees that memory, so the caller's array must
            // stay allocated until HasCompleted is true.
            var dataCopy = NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<byte>(NativeArrayUnsafeUtility.GetUnsafeReadOnlyPtr(data), data.Length, Unity.Collections.Allocator.Invalid); // This is a cringe move

            _uri = uri;
            _data = dataCopy;
            _base64Checksum = base64Checksum;
            _startThread = new Thread(GetWebContent);
            _startThread.Start();
        }

        private void GetWebContent()
        {
            var webRequestObject = WebRequest.Create(_uri);
            if (webRequestObject is HttpWebRequest hwr)
            {
                hwr.Method = "PUT";
                // An empty Content-Type is sent in place of the library's default.
                hwr.ContentType = "";
                hwr.Headers.Add(HttpRequestHeader.ContentMd5, _base64Checksum);
                _request = hwr;
                // The body is written in RequestCallback once the request stream is available. The
                // response is read after that.
                _request.BeginGetRequestStream(RequestCallback, null);
            }
            else
            {
                CompletedSuccessfully = false;
                ErrorMessage = $"Created request was not a valid HttpWebRequest: {webRequestObject}";
                HasCompleted = true;
            }
        }

        void ResponseCallback(System.IAsyncResult responseAsyncResult)
        {
            try
            {
                var webResponse = _request.EndGetResponse(responseAsyncResult) as HttpWebResponse;
                if (webResponse != null)
                {
                    // Only 200 OK counts as success. Any other status that comes back without an
                    // exception is reported by name.
                    if (webResponse.StatusCode != HttpStatusCode.OK)
                    {
                        CompletedSuccessfully = false;
                        ErrorMessage = $"Status code was {webResponse.StatusCode}";
                    }
                    else
                    {
                        CompletedSuccessfully = true;
                    }
                    // Closes the response on both status branches. An exception thrown before this
                    // point is caught below instead.
                    webResponse.Close();
                }
                else
                {
                    CompletedSuccessfully = false;
                    ErrorMessage = "Response was not a web response";
                }
            }
            catch (System.Exception ex)
            {
                this.CompletedSuccessfully = false;
                this.ErrorMessage = "RespErr:" + ex.Message;
            }
            finally
            {
                // Completion is flagged on every path, including exceptions, so pollers never wait
                // forever.
                HasCompleted = true;
            }
        }
    }
}
