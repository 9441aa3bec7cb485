/*
 * Exception types for the compression wrappers, carrying the failing routine's name and its
 * numeric status; the two concrete types differ only in the message they build from these values.
 */
using System;

namespace NetMiniZ
{
    /// <summary>
    /// Represents a minz (de)compression exception.
    /// </summary>
    public abstract class BaseException : Exception
    {
        public String ComponentName { get; }

        public Int32 Status { get; }
        public BaseException(String componentName, Int32 status)
        {
            ComponentName = componentName;
            Status = status;
        }
    }

    public class CompressException : BaseException
    {
        public CompressException(String componentName, Int32 status) : base(componentName, status) { }

        /// <summary>
        /// The text is built from ComponentName and Status each time Message is read, so it always
        /// reflects the stored values.
        /// </summary>
        public override String Message => $"Compression routine {ComponentName} failed with error code {Status}.";
    }

    public class DecompressException : BaseException
    {
        public DecompressException(String componentName, Int32 status) : base(componentName, status) { }

        public override String Message => $"Decompression routine {ComponentName} failed with error code {Status}.";
    }
}
