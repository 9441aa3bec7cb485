/*
 * Downloads one URL to a local file on a background thread, hashing the bytes with MD5 as they
 * arrive. The constructor starts a thread, the thread opens an HttpWebRequest, and the async
 * response callback streams the body to disk in 1 KB chunks. Callers poll the public properties:
 * progress through BytesDownloaded and TotalByteSize, then HasCompleted, CompletedSuccessfully and
 * ErrorMessage. Every failure path sets the result fields before HasCompleted.
 */
using System.Net;
using System.IO;
using System.Threading;

/// <summary>
/// No strings attached HttpWebRequest handler, avoiding boehm that pops up in any other scenario.
/// Since it doesn't use IEnumerators/coroutines, it's not easy to cancel like the normal Download class.
/// </summary>
public static class DumberDownloader
{
    /// <summary>
    /// Returns a Request that is already downloading, because the Request constructor starts the
    /// work.
    /// </summary>
    public static Request S3(string uri, string dstPath, Bounce.Unmanaged.MD5 expectedHash = default) { return new Request(uri, dstPath, expectedHash); }

    public class Request
    {
        /// <summary>
        /// Each read from the response stream asks for at most this many bytes.
        /// </summary>
        const int CHUNK_SIZE = 1024;
        readonly System.Threading.Thread _startThread;
        readonly string _uri;
        readonly string _dstPath;
        readonly Bounce.Unmanaged.MD5 _expectedHash;

        HttpWebRequest _request;
        public bool HasCompleted { get; private set; }
        public bool CompletedSuccessfully { get; private set; }
        public string ErrorMessage;
        public bool SizeKnown { get; private set; }
        public long BytesDownloaded { get; private set; }
        public long TotalByteSize { get; private set; }

        public Request(string uri, string dstPath, Bounce.Unmanaged.MD5 expectedHash = default)
        {
            _uri = uri;
            _dstPath = dstPath;
            _expectedHash = expectedHash;
            // The request is begun off the caller's thread. Its outcome only shows up in the
            // polled properties.
            _startThread = new Thread(GetWebContent);
            _startThread.Start();
        }

        private void GetWebContent()
        {
            var webRequestObject = WebRequest.Create(_uri);
            // WebRequest.Create can return other request types, for example for file URIs. Only
            // HTTP ones go on.
            if (webRequestObject is HttpWebRequest hwr)
            {
                _request = hwr;
                // ResponseCallback runs when headers arrive, and it does all of the reading and
                // writing.
                _request.BeginGetResponse(ResponseCallback, null);
            }
            else
            {
                CompletedSuccessfully = false;
                ErrorMessage = $"Created request was not a valid HttpWebRequest: {webRequestObject}";
                HasCompleted = true;
            }
        }

        private unsafe void ResponseCallback(System.IAsyncResult responseAsyncResult)
        {
            HttpWebResponse response;
            try
            {
                // Network and HTTP errors surface here as exceptions and end the request with a
                // "DLErr" message.
                response = _request.EndGetResponse(responseAsyncResult) as HttpWebResponse;
            }
            catch (System.Exception ex)
            {
                CompletedSuccessfully = false;
                ErrorMessage = "DLErr: " + ex.Message;
                HasCompleted = true;
                return;
            }
            // Disposes the response when the callback returns, on every path below.
            using var responseScope = response;

            var contentLength = response.ContentLength;

            // -1 means the server sent no length. The loop needs the full length to know when to
            // stop, so such downloads fail.
            if (contentLength == -1)
            {
                CompletedSuccessfully = false;
                ErrorMessage = "Content length == -1";
                HasCompleted = true;

            }
            else
            {
                TotalByteSize = contentLength;
                SizeKnown = true;
                Bounce.Unmanaged.MD5 hash = default;
                // Final writes the digest through this pointer straight into the local MD5 value.
                var ptr = &hash;

                PicoHash.MD5.Context ctx = PicoHash.MD5.Context.Create();

                using var stream = response.GetResponseStream();
                try
                {
                    // FileMode.Create truncates any existing file at the destination.
                    // FileShare.None keeps others from opening it during the write.
                    using var localStream = new FileStream(_dstPath, FileMode.Create, FileAccess.Write, FileShare.None);

                    var read = 0;
                    var data = new byte[CHUNK_SIZE];
                    do
                    {
                        var currSize = stream.Read(data, 0, CHUNK_SIZE);
                        // A read of zero bytes before contentLength is reached means the stream
                        // ended early. For a 3000-byte body, reads of 1024, 1024 and 952 end the
                        // loop, but a zero read at 2048 throws. With a length of 0 the body runs
                        // once, reads nothing and does not throw.
                        if (currSize == 0 && read < contentLength)
                            throw new IOException("Connection closed before all content was received.");
                        read += currSize;
                        BytesDownloaded = read;
                        localStream.Write(data, 0, currSize);

                        // The buffer is pinned so its address can go to the unmanaged MD5 update,
                        // and only the bytes just read are hashed.
                        fixed (byte* ptr2 = data)
                        {
                            PicoHash.MD5.Update(&ctx, ptr2, (uint)currSize);
                        }
                    }
                    while (read < contentLength);

                    PicoHash.MD5.Final(&ctx, (byte*)ptr);
                    // The check runs only when the caller passed an expected hash other than the
                    // parameter's default. A mismatch still leaves the written file on disk.
                    if (_expectedHash != default && hash != _expectedHash)
                    {
                        ErrorMessage = $"Incorrect hash. Expected {_expectedHash}, received {hash}.";
                        CompletedSuccessfully = false;
                    }
                    else
                    {
                        CompletedSuccessfully = true;
                    }
                }
                catch (System.Exception ex)
                {
                    this.CompletedSuccessfully = false;
                    this.ErrorMessage = "DLErr: " + ex.Message;
                }
                finally
                {
                    // Set in finally, so the poller sees completion even after an exception. The
                    // error fields are written first.
                    HasCompleted = true;
                    stream?.Close();
                }
            }
        }
    }
}
