namespace Bounce.UnsafeViews
{
    /// <summary>
    /// The characters of a packed string, read in place (no copy); it must not outlive the data.
    /// </summary>
    public readonly unsafe struct UnsafeStringView
    {
        private readonly char* _chars;
        public readonly int Length;

        public UnsafeStringView(char* chars, int length)
        {
            _chars = chars;
            Length = length;
        }

        public override string ToString() => _chars == null ? null : new string(_chars, 0, Length);
    }
}
