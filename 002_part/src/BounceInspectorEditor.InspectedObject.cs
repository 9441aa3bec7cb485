using UnityEditor;

public partial class BounceInspectorEditor<T> : Editor where T : UnityEngine.Object
{
    /// <summary>
    /// The inspected target as T, cached on first use.
    /// </summary>
    protected T InspectedObject
    {
        get
        {
            if (_iObject == null)
                _iObject = target as T;

            return _iObject;
        }
    }
}
