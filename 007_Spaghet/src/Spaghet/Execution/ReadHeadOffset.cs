namespace Spaghet.Execution
{
    /// <summary>
    /// Where a state whose result code is Updated goes on reading: Reset starts over at the first
    /// byte of the instructions, where the VM starts a script that has not run; the other jumps to
    /// the header of its state's update section.
    /// </summary>
    public enum ReadHeadOffset : ushort
    {
        Reset = 0,
        JumpToStateUpdateSectionHeader = 1
    }
}
