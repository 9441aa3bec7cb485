using System;
using Bounce.Unmanaged;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine.Profiling;

/// <summary>
/// Wraps a request ready to go out on the websocket.
/// Further wraps within success and error callbacks that are relayed back to the caller.
/// <see cref="BackendSocketClient.Requestor{O, I}"/>
/// </summary>
public class WsRequest<O, I> : IWsRequest
    where O : WsRequestMsg, new()
    where I : WsResponseMsg, new()
{
    /// <summary>
    /// Built once per closed generic type so profiling labels allocate no strings per message.
    /// </summary>
    private static readonly string _profileName = $"WsRequest<{typeof(O).Name}, {typeof(I).Name}>";
    private static readonly string _profileOnMessageName = $"{_profileName}.OnMessage";
    private static readonly string _profileOnDecodeName = $"{_profileOnMessageName} [json decode]";
    private static readonly string _profileOnCallbackName = $"{_profileOnMessageName}[success callback]";
    private I _responseObj;
    private BackendSocketClient.Requestor<O, I> _requestor;

    /// <summary>
    /// The request payload.
    /// </summary>
    public O Payload { get; private set; }

    /// <summary>
    /// The unique request identifier used to match responses with calls.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The total number of attempts to send this request.
    /// </summary>
    public int Index { get; set; }

    /// <summary>
    /// When the request went out (maybe).
    /// </summary>
    public float TimeSent { get; set; }

    /// <summary>
    /// When the request will be considered timed out, never (-1), or immediately (0).
    /// </summary>
    public float Deadline { get; set; }

    /// <summary>
    /// What to do when the request response is received.
    /// </summary>
    public Action<I> SuccessCallback { get; private set; }

    /// <summary>
    /// What to do when the request times out.
    /// </summary>
    public Action<Exception> ExceptionCallback { get; private set; }

    /// <summary>
    /// Whether to retry sending this request when a problem occurs (timeout or send failure presumably).
    /// </summary>
    public Func<WsRequestFailure, bool> ShouldRetryCallback { get; private set; }

    public WsRequest()
    {
    }

    /// <summary>
    /// Pooled instances are refilled here instead of constructed, so every field must be
    /// overwritten on each reuse.
    /// </summary>
    public void Reset(int requestId, O payload, Action<I> successCallback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback, float deadline, I responseObj, BackendSocketClient.Requestor<O, I> requestor)
    {
        Id = requestId;
        Payload = payload;
        SuccessCallback = successCallback;
        ExceptionCallback = exceptionCallback;
        ShouldRetryCallback = shouldRetryCallback;
        Deadline = deadline;
        _responseObj = responseObj;
        _requestor = requestor;
    }

    /// <summary>
    /// Decodes a response into the pooled response object and routes to exactly one callback.
    /// </summary>
    public unsafe void OnMessage(byte[] msgBytes, int byteOffset)
    {
        bool success;
        // Pinning keeps the managed array from moving while the native view points at it.
        fixed (byte* buffer = msgBytes)
        {
            // Allocator.None means the view owns nothing and must not be disposed or used after
            // the fixed block ends.
            var nativeArray = NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<byte>(buffer, msgBytes.Length, Allocator.None);
            success = _responseObj.Read(nativeArray, ref byteOffset);
        }

        if (success)
        {
            // The callback receives the pooled object; anything kept past ReturnInternalsToPools
            // may be overwritten by a later request.
            SuccessCallback(_responseObj);
        }
        else
        {
            ExceptionCallback(new Exception("Failed to read binary I message"));
        }
    }

    public void Write(NativeList<byte> msg)
    {
        // The header must precede the payload, so the payload write always follows it.
        GarteTro.Wrangle.WriteHeader(msg);
        Payload.Write(msg, Id);
    }

    public override string ToString()
    {
        return $"[WsRequest<{typeof(O).Name}, {typeof(I).Name}> id:{Id}]";
    }

    /// <summary>
    /// Hands payload, response and this wrapper back to the requestor's pools; the instance must
    /// not be touched afterwards.
    /// </summary>
    public void ReturnInternalsToPools()
    {
        _requestor.Return(Payload);
        _requestor.Return(_responseObj);
        _requestor.Return(this);
    }
}
