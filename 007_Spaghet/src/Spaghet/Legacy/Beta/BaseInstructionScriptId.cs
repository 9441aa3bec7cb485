namespace Spaghet.Legacy.Beta
{
    /// <summary>
    /// The base scripts at the start of a beta script's instructions, by instruction index; a beta
    /// state at or below HideObject had not got past hiding its object. HideObject mirrors
    /// Spaghet.Execution.ReservedInstructionId.HideObj.
    /// </summary>
    public enum BaseInstructionScriptId : ushort
    {
        HideObject = 0
    }
}
