/// <summary>
/// Implemented by UI elements that can be set selected or unselected.
/// </summary>
public interface IUISelect
{
    void Select(bool value);
}
