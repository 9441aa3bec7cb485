// Stand-in for UnityEngine.Jobs.TransformAccessArray (engine core): a real list of transforms for jobs,
// shared by every copy of the struct; created when built, gone after Dispose.
using System;
using System.Collections.Generic;

namespace UnityEngine.Jobs
{
    public struct TransformAccessArray : IDisposable
    {
        List<Transform> m_Transforms;

        public TransformAccessArray(int capacity, int desiredJobCount = -1) => m_Transforms = new List<Transform>(capacity);

        public static void Allocate(int capacity, int desiredJobCount, out TransformAccessArray array)
            => array = new TransformAccessArray(capacity, desiredJobCount);

        public bool isCreated => m_Transforms != null;

        public int length => m_Transforms.Count;

        /// <summary>Room before the list grows.</summary>
        public int capacity => m_Transforms.Capacity;

        public Transform this[int index]
        {
            get => m_Transforms[index];
            set => m_Transforms[index] = value;
        }

        public void Add(Transform transform) => m_Transforms.Add(transform);

        /// <summary>The last transform takes the removed one's place.</summary>
        public void RemoveAtSwapBack(int index)
        {
            int last = m_Transforms.Count - 1;
            m_Transforms[index] = m_Transforms[last];
            m_Transforms.RemoveAt(last);
        }

        public void Dispose() => m_Transforms = null;
    }
}
