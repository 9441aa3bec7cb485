/*
 * Asset, created from Tutorials/Collection in the Create menu, that groups tutorial items into
 * categories. Each category has a serialized name, a localized title and an ordered list of
 * TutorialItemAsset references.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "TutorialCollection", menuName = "Tutorials/Collection")]
public class TutorialCollection : ScriptableObject
{
    [SerializeField]
    private List<TutorialCategory> categories = new List<TutorialCategory>();
    /// <summary>
    /// Returns the serialized list itself, so callers that change it change the asset.
    /// </summary>
    public List<TutorialCategory> Categories => categories;

    [Serializable]
    public class TutorialCategory
    {
        [SerializeField]
        private string name;
        [SerializeField]
        private LocalizedString title;
        public LocalizedString Title => title;

        [SerializeField]
        private List<TutorialItemAsset> tutorials = new List<TutorialItemAsset>();
        public List<TutorialItemAsset> Tutorials => tutorials;
    }
}
