// Stand-in for LocalizedString (Localization package): a reference to a localized text, plain; gives its key's text (no tables are loaded).

namespace UnityEngine.Localization
{
    public class LocalizedString
    {
    }
}
