// Stand-in for UnityEngine.GUILayoutOption (IMGUI): plain; keeps the option's kind and value.
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal readonly string m_Kind;
        internal readonly float m_Value;

        internal GUILayoutOption(string kind, float value)
        {
            m_Kind = kind;
            m_Value = value;
        }
    }
}
