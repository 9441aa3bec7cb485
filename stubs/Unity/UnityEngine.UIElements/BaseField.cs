// Stand-in for UnityEngine.UIElements.BaseField<T> (UIElements): keeps a label and a value; setting a different value (as the user typing it) sends a ChangeEvent to the registered handlers.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
    {
        TValueType m_Value;
        internal EventCallback<ChangeEvent<TValueType>> m_ValueChanged;

        public string label { get; set; }

        protected BaseField(string label)
        {
            this.label = label;
        }

        public virtual TValueType value
        {
            get => m_Value;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(m_Value, value))
                    return;
                var previous = m_Value;
                m_Value = value;
                m_ValueChanged?.Invoke(new ChangeEvent<TValueType>(previous, value));
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) => m_Value = newValue;
    }
}
