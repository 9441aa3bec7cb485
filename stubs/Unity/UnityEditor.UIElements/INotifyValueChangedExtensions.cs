// Stand-in for UnityEditor.UIElements.INotifyValueChangedExtensions (editor UIElements): registers a handler that a field calls when its value changes.
using UnityEngine.UIElements;

namespace UnityEditor.UIElements
{
    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is BaseField<T> field))
                return false;
            field.m_ValueChanged += callback;
            return true;
        }
    }
}
