// Stand-in for RawImage (Unity UI package): a UI texture, plain; keeps its texture, draws nothing.
namespace UnityEngine.UI
{
    public class RawImage : Graphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture
        {
            get => m_Texture;
            set => m_Texture = value;
        }
    }
}
