// Stand-in for LayerMask (engine): a bit mask of layers, convertible to and from int; plain value.
namespace UnityEngine
{
    public struct LayerMask
    {
        int m_Mask;

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
    }
}
