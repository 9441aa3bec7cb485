// Stand-in for TransformAccessArray (engine): an ordered set of transforms that jobs walk; real list shared by every copy.
using System;
using System.Collections.Generic;

namespace UnityEngine.Jobs
{
    public struct TransformAccessArray : IDisposable
    {
        sealed class Store
        {
            public readonly List<Transform> Transforms = new List<Transform>();
            public int Capacity;
        }

        Store m_Store;

        public static void Allocate(int capacity, int desiredJobCount, out TransformAccessArray array)
        {
            array = new TransformAccessArray { m_Store = new Store { Capacity = capacity } };
        }

        public bool isCreated => m_Store != null;
        public int length => m_Store.Transforms.Count;

        public int capacity
        {
            get => m_Store.Capacity;
            set => m_Store.Capacity = value;
        }

        public Transform this[int index]
        {
            get => m_Store.Transforms[index];
            set => m_Store.Transforms[index] = value;
        }

        public void Add(Transform transform)
        {
            m_Store.Transforms.Add(transform);
            if (m_Store.Transforms.Count > m_Store.Capacity) m_Store.Capacity = m_Store.Transforms.Count;
        }

        /// <summary>The last transform takes the removed one's place.</summary>
        public void RemoveAtSwapBack(int index)
        {
            var list = m_Store.Transforms;
            int last = list.Count - 1;
            list[index] = list[last];
            list.RemoveAt(last);
        }

        public void Dispose()
        {
            if (m_Store == null) throw new InvalidOperationException("TransformAccessArray is not created");
            m_Store.Transforms.Clear();
            m_Store = null;
        }
    }
}
