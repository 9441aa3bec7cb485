// Stand-in for UnityEngine.Behaviour (engine core): a component that can be enabled and disabled.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                OnEnabledChanged();
            }
        }

        public bool isActiveAndEnabled => m_Enabled && gameObject != null && gameObject.activeInHierarchy;

        /// <summary>A MonoBehaviour sends OnEnable or OnDisable from here.</summary>
        internal virtual void OnEnabledChanged() { }
    }
}
