using UnityEngine;

/// <summary>
/// Base of the components that hold an asset's scripts and their packed data.
/// </summary>
public abstract class ScriptRoot : MonoBehaviour
{
}
