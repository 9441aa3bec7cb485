// Stand-in for UnityEditor.UIElements.IntegerField (editor UIElements): a field keeping an int.
using UnityEngine.UIElements;

namespace UnityEditor.UIElements
{
    public class IntegerField : BaseField<int>
    {
        public IntegerField() : this(null) { }

        public IntegerField(string label) : base(label) { }
    }
}
