// Stand-in for ModIO.Result (mod.io plug-in): whether a call succeeded, with a message when it did not.
namespace ModIO
{
    public struct Result
    {
        readonly bool m_Succeeded;

        public readonly string message;

        Result(bool succeeded, string message)
        {
            m_Succeeded = succeeded;
            this.message = message;
        }

        internal static Result Success => new Result(true, "");

        internal static Result Failure(string message) => new Result(false, message);

        public bool Succeeded() => m_Succeeded;

        public override string ToString() => m_Succeeded ? "Success" : "Failed: " + message;
    }
}
