namespace Spaghet.Legacy.V4
{
    /// <summary>
    /// Byte-sized codes kept in step with Spaghet.VM.ExecutionResultCode up to 12.
    /// Updated marks a state set from outside the VM, whose read head, instruction index and state
    /// code are the Spaghet.Execution reserved values.
    /// </summary>
    public enum ExecutionResultCode : byte
    {
        NotExecuted = 0,
        Success = 1,
        Yielded = 2,
        StillInProgress = 3,
        UnknownError = 4,
        NotImplemented = 5,
        UnknownOpCode = 6,
        UnknownSizeCode = 7,
        UnknownLocationCode = 8,
        AttemptedStoreToGlobal = 9,
        InvalidInstructionOffset = 10,
        TooManyMessagesSentWithinWindow = 11,
        YieldToOutOfBoundsArg = 12,
        Updated = 13
    }
}
