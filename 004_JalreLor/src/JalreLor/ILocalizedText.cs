namespace JalreLor
{
    /// <summary>
    /// Localized TextMeshPro text of type T (UiText, SceneText); the text inspector works on it
    /// through the element contract.
    /// </summary>
    public interface ILocalizedText<T> : ILocalizedElem
    {
    }
}
