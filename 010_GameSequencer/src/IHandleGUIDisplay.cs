/// <summary>
/// Exposes methods to show or hide a GUI and to query whether it is showing.
/// </summary>
public interface IHandleGUIDisplay
{
    void GUIShow();
    void GUIHide();
    bool IsShowing();
}
