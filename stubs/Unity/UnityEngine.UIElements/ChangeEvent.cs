// Stand-in for UnityEngine.UIElements.ChangeEvent<T> (UIElements): the old and new value of a field that changed.
namespace UnityEngine.UIElements
{
    public class ChangeEvent<T>
    {
        public T previousValue { get; }
        public T newValue { get; }

        public ChangeEvent(T previousValue, T newValue)
        {
            this.previousValue = previousValue;
            this.newValue = newValue;
        }
    }
}
