/*
 * Unity-serializable text record holding Id, Text and Context; values saved under the field name
 * Path load into Context.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace JalreLor
{
    [Serializable]
    public class Entry
    {
        [SerializeField] public SerializedNGuid Id;
        [SerializeField] public string Text;
        [FormerlySerializedAs("Path")] [SerializeField] public string Context;
    }
}
