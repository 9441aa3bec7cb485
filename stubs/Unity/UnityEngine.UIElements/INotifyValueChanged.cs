// Stand-in for UnityEngine.UIElements.INotifyValueChanged<T> (UIElements): a control with a value whose changes it reports.
namespace UnityEngine.UIElements
{
    public interface INotifyValueChanged<T>
    {
        T value { get; set; }

        void SetValueWithoutNotify(T newValue);
    }
}
