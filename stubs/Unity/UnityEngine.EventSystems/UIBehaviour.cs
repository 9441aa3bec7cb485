// Stand-in for UIBehaviour (Unity UI package): base of the UI components, plain; its life-cycle hooks are virtual so components can call their base.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnValidate()
        {
        }

        public virtual bool IsActive() => isActiveAndEnabled;
    }
}
