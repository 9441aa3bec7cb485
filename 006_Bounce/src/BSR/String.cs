using System.Runtime.CompilerServices;
using System.Text;

namespace BSR
{
    /// <summary>
    /// A string inside a packed blob, kept as its UTF-8 bytes. A string packed from null stays
    /// invalid and reads back as null.
    /// </summary>
    public unsafe struct String
    {
        internal Array<byte> _bytes;

        public string GetString()
        {
            if (!_bytes.IsValid)
                return null;
            return Encoding.UTF8.GetString((byte*)Unsafe.AsPointer(ref _bytes.ElementRef(0)), _bytes.Length);
        }
    }
}
