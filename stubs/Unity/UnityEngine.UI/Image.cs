// Stand-in for Image (Unity UI package): a UI sprite, plain; keeps its sprite and fill, draws nothing.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        public enum Origin360
        {
            Bottom,
            Right,
            Top,
            Left
        }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private int m_FillOrigin;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        public int fillOrigin
        {
            get => m_FillOrigin;
            set => m_FillOrigin = value;
        }
    }
}
