namespace DataModel
{
    /// <summary>
    /// Carries nothing: the client's history says what is redone.
    /// </summary>
    public readonly struct RedoOp
    {
    }
}
