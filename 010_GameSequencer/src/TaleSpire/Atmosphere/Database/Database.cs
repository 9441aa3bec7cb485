/*
 * GUID-keyed stores of atmosphere definitions. Populate fills them from the lists on
 * AtmosphereManager's AtmosphereAsset, and they are then read by GUID, by position or as a whole
 * list. Until Populate runs, every GUID lookup returns default.
 */
using System.Collections.Generic;

using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;

namespace TaleSpire.Atmosphere.Database
{
    public abstract class Database<T>
    {
        protected DictionaryList<NGuid, T> lookup = new DictionaryList<NGuid, T>();

        public IReadOnlyList<T> GetList()
        {
            return lookup.List;
        }

        /// <summary>
        /// Returns default, which is null for the class types stored here, when the GUID is
        /// unknown.
        /// </summary>
        public T GetItem(NGuid GUID)
        {
            if (lookup.ContainsKey(GUID))
                return lookup[GUID];

            return default;
        }

        public T GetAtIndex(int index)
        {
            return lookup.Values[index];
        }

        protected void Add(NGuid GUID, T item)
        {
            lookup.Add(GUID, item);
        }

        public abstract void Populate();
    }

    public class DayCycleDatabase : Database<DayCycleData>
    {
        /// <summary>
        /// Parses each entry's GUID string afresh and keeps only the first entry per GUID, so
        /// duplicates in the asset and repeated Populate calls add nothing that is already present.
        /// </summary>
        public override void Populate()
        {
            var dataList = AtmosphereManager.Instance.AtmosphereAsset.DayCycleData;

            for (var i = 0; i < dataList.Count; i++)
            {
                var nGUID = new Bounce.Unmanaged.NGuid(dataList[i].GUID);
                if (!lookup.ContainsKey(nGUID))
                    Add(nGUID, dataList[i]);
            }
        }
    }

    public class EffectDatabase : Database<EffectData>
    {
        /// <summary>
        /// Applies the same first-entry-wins rule to effect entries.
        /// </summary>
        public override void Populate()
        {
            var dataList = AtmosphereManager.Instance.AtmosphereAsset.EffectData;

            for (var i = 0; i < dataList.Count; i++)
            {
                var nGUID = new Bounce.Unmanaged.NGuid(dataList[i].GUID);
                if (!lookup.ContainsKey(nGUID))
                    Add(nGUID, dataList[i]);
            }
        }
    }
}
