/*
 * Declares what every localizable text element provides: refreshing from translations, text
 * parameters and context, exporting its entries, and taking a new id.
 */
using Bounce;
using Bounce.ManagedCollections;
using UnityEngine;

namespace JalreLor
{
    public interface ILocalizedElem
    {
        void Touch();
        
        bool ShouldBeLocalized { get; set; }
        
        TextParameters TextParameters { get; set; }

        string Context { get; set; }
        
        void ApplyParams();
        
        void ExtractEntries(BList<Entry> entries);
        
        void SetNewIds();
    }
}
