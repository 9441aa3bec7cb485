/*
 * A serializable link between a target transform, its name and UI texts.
 */
using System;
using UnityEngine;

[Serializable]
public class TargetInfo
{
    public Transform Transform;
    public string TargetName;
    public string ButtonText;
    public string InfoText;
}
