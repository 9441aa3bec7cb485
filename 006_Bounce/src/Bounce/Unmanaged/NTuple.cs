namespace Bounce.Unmanaged
{
    /// <summary>
    /// A plain two-value tuple that stays unmanaged when its values are.
    /// </summary>
    public readonly struct NTuple<A, B>
    {
        public readonly A Item1;
        public readonly B Item2;

        public NTuple(A item1, B item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public void Deconstruct(out A item1, out B item2)
        {
            item1 = Item1;
            item2 = Item2;
        }
    }

    public static class NTuple
    {
        public static NTuple<A, B> New<A, B>(A item1, B item2) => new NTuple<A, B>(item1, item2);
    }
}
