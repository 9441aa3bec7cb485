/*
 * Holds the client's fixed tuning values and shared static buffers: the broadcast id span per API,
 * heartbeat and reconnect timing, the retry count, the socket log level, the prebuilt heartbeat
 * frame and a reusable encode buffer.
 */
using Unity.Collections;
using LogLevel = WebSocketSharp.LogLevel;

// ReSharper disable once CheckNamespace

namespace Lansarex.TaleSpire.Runtime
{
    public partial class BackendSocketClient
    {
        private const int MSG_PER_API = 1000;
        private const float HEARTBEAT_DELAY = 30;
        private const float DELAY_BETWEEN_RECONNECT_ATTEMPTS = 3;
        private const int RECONNECT_RETRY_COUNT = 10;
        private const LogLevel DEFAULT_LOG_LEVEL = LogLevel.Trace;

        private static readonly byte[] _heartBeatMessage;

        private static NativeList<byte>         _tmpMessageData;
    }
}
