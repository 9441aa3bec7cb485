/// <summary>
/// Implemented by UI elements that expose a single initialization method.
/// </summary>
public interface IUIInit
{
    void UIIInit();
}
