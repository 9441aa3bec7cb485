namespace GarteTro
{
    /// <summary>
    /// Result codes of the backend's responses (their int ResCode fields); 0 is success, as the
    /// callers that test for 0 read it.
    /// </summary>
    public static class ResCode
    {
        public const int Ok = 0;
    }
}
