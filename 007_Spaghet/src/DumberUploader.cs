/*
 * Uploads a block of native memory over HTTP on a background thread and exposes progress and
 * outcome as polled properties. The constructor aliases the caller's bytes and starts a thread
 * that builds the request. The upload and response steps then run as chained async callbacks:
 * GetWebContent opens the request stream, RequestCallback streams the data in 1 KiB chunks and
 * asks for the response, and ResponseCallback checks the status and optionally reads the body.
 * Callers poll HasCompleted, then read the success flags and ErrorMessage. S3 is a preset for a
 * PUT with a Content-MD5 header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Bounce.ManagedCollections;
using UnityEngine;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;


public static class DumberUploader
{
	public class Request
	{
		/// <summary>
		/// Size of the one scratch buffer used both for copying upload data out of native memory
		/// and for reading the response body.
		/// </summary>
		private const int CHUNK_SIZE = 1024;

		private readonly Thread _startThread;
		private readonly string _uri;
		private readonly NativeArray<byte> _data;
		private readonly RequestMethod _method;
		private readonly string _contentType;
		private readonly Dictionary<HttpRequestHeader, string> _headers;
		private readonly RemoteCertificateValidationCallback _certificateValidator;
		private readonly bool _readResponse;
		private HttpWebRequest _request;

		/// <summary>
		/// Set on every exit path, after a failure in any stage or once the response has been
		/// handled; poll this before trusting the other results.
		/// </summary>
		public bool HasCompleted { get; private set; }
		public HttpWebResponse Response;
		/// <summary>
		/// Filled only when readResponse was requested and a response arrived.
		/// </summary>
		public BList<byte> ResponseBytes;
		public bool RequestSucceeded { get; private set; }
		public bool ReadResponseSucceeded { get; private set; }
		/// <summary>
		/// ReadResponseSucceeded becomes true even for non-2xx statuses, so both flags are needed
		/// to tell a full success.
		/// </summary>
		public bool CompletedSuccessfully => RequestSucceeded && ReadResponseSucceeded;
		public readonly long TotalByteSize;
		/// <summary>
		/// Grows in chunk steps on the upload thread; for example, 2500 bytes report 1024, then
		/// 2048, then 2500.
		/// </summary>
		public long BytesUploaded { get; private set; }
		public string ErrorMessage { get; private set; }

		public unsafe Request(
			string uri,
			NativeArray<byte> data,
			RequestMethod method,
			string contentType,
			Dictionary<HttpRequestHeader, string> headers,
			bool readResponse,
			RemoteCertificateValidationCallback certificateValidator = null)
		{
            // Builds a second view over the same bytes with Allocator.None and its own safety
            // handle, so the worker can read them apart from the caller's handle. Nothing is
            // copied, so the original array must stay allocated and unchanged until HasCompleted.
            var newData = Unity.Collections.LowLevel.Unsafe.NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<byte>(
                Unity.Collections.LowLevel.Unsafe.NativeArrayUnsafeUtility.GetUnsafeReadOnlyPtr(data), data.Length, Allocator.None);
            Unity.Collections.LowLevel.Unsafe.NativeArrayUnsafeUtility.SetAtomicSafetyHandle(ref newData,
                Unity.Collections.LowLevel.Unsafe.AtomicSafetyHandle.Create());
            
			_uri = uri;
			_data = newData;
			_certificateValidator = certificateValidator;
			_method = method;
			_contentType = contentType;
			_headers = headers;
			_readResponse = readResponse;

			_startThread = new Thread(GetWebContent)
			{
				Name = "DumberUploader.GetWebContent"
			};

			TotalByteSize = _data.Length;
			BytesUploaded = 0;
			// Started last so every field is assigned before the worker reads it.
			_startThread.Start();
		}

		private readonly byte[] _buffer = new byte[CHUNK_SIZE];

		private void GetWebContent()
		{
			try
			{
			var webRequest = WebRequest.Create(_uri);
			if (webRequest is HttpWebRequest httpWebRequest)
			{
				// Uses the enum member name as the HTTP verb, so PUT becomes "PUT".
				httpWebRequest.Method = Enum.GetName(_method.GetType(), _method);
				httpWebRequest.ContentType = _contentType;

				for (var index = 0; index < _headers.Count; index++)
				{
					var header = _headers.ElementAt(index);
					// User-Agent and Accept are restricted headers on HttpWebRequest and must be
					// set through their properties; all other headers go into the header
					// collection.
					switch (header.Key)
					{
						case HttpRequestHeader.UserAgent:
							httpWebRequest.UserAgent = header.Value;
							break;
						case HttpRequestHeader.Accept:
							httpWebRequest.Accept = header.Value;
							break;
						default:
							httpWebRequest.Headers.Add(header.Key, header.Value);
							break;
					}
				}

				// Without a custom validator, only certificates with no SSL policy errors are
				// accepted.
				httpWebRequest.ServerCertificateValidationCallback =
					_certificateValidator ?? ValidateServerCertificate;

				_request = httpWebRequest;
				// Work continues in RequestCallback, and HasCompleted stays false until a later
				// stage finishes.
				_request.BeginGetRequestStream(RequestCallback, null);
			}
			else
			{
				RequestSucceeded = false;
				ReadResponseSucceeded = false;
				ErrorMessage = $"Created request was not a valid HttpWebRequest: {webRequest}";
				HasCompleted = true;
			}
			}
			catch (Exception exception)
			{
				RequestSucceeded = false;
				ReadResponseSucceeded = false;
				ErrorMessage = $"ReqErr:{exception.Message}\n{exception.StackTrace}";
				HasCompleted = true;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "UnusedParameter.Local")]
		private static bool ValidateServerCertificate(
			object sender,
			X509Certificate certificate,
			X509Chain chain,
			SslPolicyErrors sslPolicyErrors)
		{
			return sslPolicyErrors == SslPolicyErrors.None;
		}

		private unsafe void RequestCallback(IAsyncResult requestAsyncResult)
		{
			try
			{
				using (var postStream = _request.EndGetRequestStream(requestAsyncResult))
				{
					var pointer = _data.GetUnsafeReadOnlyPtr<byte>();
					var bytesRemaining = _data.Length;
					
					fixed(void* bufferPointer = _buffer)
					{
						// Copies each slice from native memory into the managed buffer, because
						// Stream.Write takes a byte array.
						while (bytesRemaining > 0)
						{
							var bytesToCopy = Math.Min(bytesRemaining, CHUNK_SIZE);
							UnsafeUtility.MemCpy(bufferPointer, pointer, bytesToCopy);
							postStream.Write(_buffer, 0, bytesToCopy);

							pointer = (byte*) pointer + bytesToCopy;
							BytesUploaded += bytesToCopy;
							bytesRemaining -= bytesToCopy;
						}
					}

					postStream.Close();

					// The response is requested only after the whole body has been written and the
					// stream closed.
					_request.BeginGetResponse(ResponseCallback, null);
				}
			}
			catch (Exception exception)
			{
				HasCompleted = true;
				RequestSucceeded = false;
				ReadResponseSucceeded = false;
				ErrorMessage = $"ReqErr:{exception.Message}\n{exception.StackTrace}";
			}
		}

		private void ResponseCallback(IAsyncResult responseAsyncResult)
		{
			try
			{
				if (_request.EndGetResponse(responseAsyncResult) is HttpWebResponse httpWebResponse)
				{
					using (httpWebResponse)
					{
						var result = (int) httpWebResponse.StatusCode;
						// Any 2xx status counts as success, such as 201; a 404 fails with the
						// message "Status code was NotFound".
						if (result >= 200 && result < 300)
						{
							RequestSucceeded = true;
						}
						else
						{
							RequestSucceeded = false;
							ErrorMessage = $"Status code was {httpWebResponse.StatusCode}";
						}

						if (_readResponse)
						{
							Response = httpWebResponse;
							var stream = httpWebResponse.GetResponseStream();
							ResponseBytes = new BList<byte>(10);
							int bytesRead;
							// Reads into the shared buffer until a read returns zero, appending
							// only the bytes actually read each time.
							do
							{
								bytesRead = stream.Read(_buffer, 0, _buffer.Length);
								ResponseBytes.AddRange(_buffer, bytesRead);
							} while (bytesRead > 0);
						}

						ReadResponseSucceeded = true;
					}
				}
				else
				{
					RequestSucceeded = false;
					ErrorMessage = "Response was not a web response";
				}
			}
			catch (Exception exception)
			{
				RequestSucceeded = false;
				ReadResponseSucceeded = false;
				ErrorMessage = $"RespErr:{exception.Message}\n{exception.StackTrace}";
			}
			finally
			{
				// Set in finally so that pollers see completion even when reading the response
				// throws.
				HasCompleted = true;
			}
		}
	}

	public static Request S3(string uri, NativeArray<byte> data, string checksum)
	{
		var headers = new Dictionary<HttpRequestHeader, string>
		{
			{HttpRequestHeader.ContentMd5, checksum}
		};

		// Sends a PUT with an empty content type and the checksum as Content-MD5; the response
		// body is not read.
		return new Request(uri, data, RequestMethod.PUT, String.Empty, headers, false);
	}

	public enum RequestMethod
	{
		PUT,
		POST
	}
}
