/*
 * Supplies only the file name for an asset pack's extras JSON.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class TsAssetPackExtras
{
    public const string ExtrasFileName = "extras.json";
}
