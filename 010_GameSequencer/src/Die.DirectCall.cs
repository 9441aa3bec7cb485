public partial class Die
{
    /// <summary>
    /// The half of the direct call that the Burst compiler generates beside the function pointer
    /// holder: with no Burst-compiled code to call, the managed body runs in place.
    /// </summary>
    private static partial class BounceFixedUpdateDirectCall
    {
        public static void Invoke(ref BouncePhysics.FixedUpdateState state)
        {
            BounceFixedUpdateBody(ref state);
        }
    }
}
