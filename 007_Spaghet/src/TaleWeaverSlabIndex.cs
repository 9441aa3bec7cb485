/*
 * Serializable record for a slab entry: id, name, description, tags, group placement with
 * ordering, and a deprecation flag.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class TaleWeaverSlabIndex
{
    public SerializedNGuidStr Id;
    public string Name;

    public string Description;
    public List<string> Tags;
    public string GroupTagName;
    public int GroupTagOrder;
    public bool IsDeprecated;
}
