using System.Runtime.CompilerServices;
using Bounce.UnsafeViews;

namespace BSR
{
    /// <summary>
    /// A string inside a packed blob, kept as its UTF-16 characters, so readers can use the
    /// characters in place. A string packed from null stays invalid and reads back as null; an
    /// empty string is valid with length 0.
    /// </summary>
    public unsafe struct String
    {
        internal Array<char> _chars;

        public bool IsValid => _chars.IsValid;

        /// <summary>
        /// Number of characters.
        /// </summary>
        public int Length => _chars.Length;

        public void* GetUnsafePtr() => Unsafe.AsPointer(ref _chars.ElementRef(0));

        public string GetString()
        {
            if (!_chars.IsValid)
                return null;
            return new string((char*)GetUnsafePtr(), 0, _chars.Length);
        }

        /// <summary>The characters as a string (null for a null string), as GetString.</summary>
        public override string ToString() => GetString();

        public UnsafeStringView AsUnsafeView() =>
            _chars.IsValid ? new UnsafeStringView((char*)GetUnsafePtr(), _chars.Length) : default;

        /// <summary>
        /// True when the characters lie inside the addresses [startPos, pastEndPos); a null string
        /// has none and is in bounds.
        /// </summary>
        public bool IsInBounds(long startPos, long pastEndPos)
        {
            if (!_chars.IsValid)
                return true;
            var begin = (long)GetUnsafePtr();
            return begin >= startPos && begin + (long)sizeof(char) * _chars.Length <= pastEndPos;
        }
    }
}
