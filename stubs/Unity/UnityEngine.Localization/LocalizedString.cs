// Stand-in for LocalizedString (Localization package): a reference to a localized text, plain; no string tables are loaded, so its text is its entry key, given at once; the locale never changes, so StringChanged is never sent.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        public delegate void ChangeHandler(string value);

        [SerializeField] private string m_TableReference = "";
        [SerializeField] private string m_TableEntryReference = "";

        public event ChangeHandler StringChanged;

        public AsyncOperationHandle<string> GetLocalizedString() => new AsyncOperationHandle<string>(m_TableEntryReference ?? "");

        public override string ToString() => $"{m_TableReference}/{m_TableEntryReference}";
    }
}
