// Stand-in for UnityEditor.UIElements.FloatField (editor UIElements): a field keeping a float.
using UnityEngine.UIElements;

namespace UnityEditor.UIElements
{
    public class FloatField : BaseField<float>
    {
        public FloatField() : this(null) { }

        public FloatField(string label) : base(label) { }
    }
}
