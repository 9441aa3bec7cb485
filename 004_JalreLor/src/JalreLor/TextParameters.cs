/*
 * An asset holding a default set of text script parameters plus an array of override sets.
 */
using TMPro;
using UnityEngine;

namespace JalreLor
{
    [CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/JalreLor/Text Parameters", order = 1)]
    public class TextParameters : ScriptableObject
    {
        [SerializeField]
        public TextScriptParameters Default;

        [SerializeField]
        public TextScriptParameters[] OverrideParameters;
    }
}
