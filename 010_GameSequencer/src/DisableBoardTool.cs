/// <summary>
/// This tool can be enabled to disable board interaction. This is useful if you are in menu mode, and want to disable input on the board, but still use board tools.
/// </summary>
public class DisableBoardTool : BoardTool
{
    /// <summary>
    /// Any switch is refused while the GUI override is active.
    /// </summary>
    public override bool TrySwitch<T>()
    {
        return !SingletonBehaviour<GUIManager>.Instance.GuiOverride;
    }
}
