using UnityEngine;

/// <summary>
/// Base class for UI elements that can be managed by the Game UI Manager
/// </summary>
internal abstract class GameUIWidget : MonoBehaviour
{
    /// <summary>
    /// The unique name of this widget
    /// </summary>
    public abstract string GetWidgetName();

    /// <summary>
    /// Opens this widget.
    /// </summary>
    public void Open()
    {
        // Subclasses put their open behaviour in OnOpen. Open and Close are not virtual.
        OnOpen();
    }

    /// <summary>
    /// Closes this widget
    /// </summary>
    public void Close()
    {
        OnClose();
    }

    protected virtual void OnOpen()
    {
    }

    protected virtual void OnClose()
    {
    }
}
