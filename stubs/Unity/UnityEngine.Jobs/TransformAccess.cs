// Stand-in for TransformAccess (engine): a job's handle on one transform; reads and writes the real transform.
namespace UnityEngine.Jobs
{
    public struct TransformAccess
    {
        readonly Transform m_Transform;

        internal TransformAccess(Transform transform)
        {
            m_Transform = transform;
        }

        public bool isValid => m_Transform != null;

        public Vector3 position
        {
            get => m_Transform.position;
            set => m_Transform.position = value;
        }

        public Quaternion rotation
        {
            get => m_Transform.rotation;
            set => m_Transform.rotation = value;
        }
    }
}
