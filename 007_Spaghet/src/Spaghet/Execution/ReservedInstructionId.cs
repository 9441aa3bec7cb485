namespace Spaghet.Execution
{
    /// <summary>
    /// Instruction indices that an Updated state carries in place of a real op index: HideObj is
    /// the first, as index 0 is where the VM starts a script; Update is the state update section.
    /// </summary>
    public enum ReservedInstructionId : ushort
    {
        HideObj = 0,
        Update = 1
    }
}
