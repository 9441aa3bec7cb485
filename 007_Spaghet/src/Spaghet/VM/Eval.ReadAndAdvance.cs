using System.Runtime.CompilerServices;

namespace Spaghet.VM
{
    public static partial class Eval
    {
        /// <summary>
        /// Reads the op record at the read head, as the code writer laid its raw bytes down (no
        /// alignment), and moves the head past it.
        /// </summary>
        public static unsafe T ReadAndAdvance<T>(ref byte* instructionReadHead) where T : unmanaged
        {
            var op = Unsafe.ReadUnaligned<T>(instructionReadHead);
            instructionReadHead += sizeof(T);
            return op;
        }
    }
}
