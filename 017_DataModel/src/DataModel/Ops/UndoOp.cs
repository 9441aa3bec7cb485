namespace DataModel
{
    /// <summary>
    /// Carries nothing: the client's history says what is undone.
    /// </summary>
    public readonly struct UndoOp
    {
    }
}
