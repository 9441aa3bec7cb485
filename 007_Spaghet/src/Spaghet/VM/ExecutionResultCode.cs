/*
 * Byte-sized codes. Values 0 to 12 match Spaghet.Legacy.V4.ExecutionResultCode one for one, but 13
 * is MissingScriptNeverRunAgain here where the legacy enum has Updated.
 */
namespace Spaghet.VM
{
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
        MissingScriptNeverRunAgain = 13
    }
}
