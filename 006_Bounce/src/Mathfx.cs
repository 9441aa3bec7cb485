public static class Mathfx
{
    /// <summary>
    /// The remainder of a / b taken into [0, b), so -1 mod 4 is 3 where % gives -1.
    /// </summary>
    public static int TrueMod(int a, int b) => ((a % b) + b) % b;
}
