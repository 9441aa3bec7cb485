// Stand-in for TrafficStatsGameLevel (Photon client library): counts of the operations sent and events received. Nothing goes on a wire here, so the byte counts and timings stay 0.
public class TrafficStatsGameLevel
{
    public int LongestEventCallback;
    public int TotalIncomingMessageCount => EventCount + ResultCount;
    public long TotalIncomingByteCount => EventByteCount + ResultByteCount;
    public int TotalMessageCount => TotalIncomingMessageCount + TotalOutgoingMessageCount;
    public long TotalByteCount => TotalIncomingByteCount + TotalOutgoingByteCount;
    public int SendOutgoingCommandsCalls;
    public int DispatchIncomingCommandsCalls;
    public int LongestDeltaBetweenSending;
    public int LongestDeltaBetweenDispatching;
    public byte LongestEventCallbackCode;
    public int TotalOutgoingMessageCount => OperationCount;
    public byte LongestOpResponseCallbackOpCode;
    public int LongestOpResponseCallback;
    public int EventCount;
    public long EventByteCount;
    public int ResultCount;
    public long ResultByteCount;
    public int OperationCount;
    public long OperationByteCount;
    public long TotalOutgoingByteCount => OperationByteCount;
}
