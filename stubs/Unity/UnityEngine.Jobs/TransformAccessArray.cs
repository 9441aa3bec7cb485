// Stand-in for UnityEngine.Jobs.TransformAccessArray (engine core): a list of transforms for jobs; created
// when built, gone after Dispose.
using System;
using System.Collections.Generic;

namespace UnityEngine.Jobs
{
    public struct TransformAccessArray : IDisposable
    {
        List<Transform> m_Transforms;

        public TransformAccessArray(int capacity, int desiredJobCount = -1) => m_Transforms = new List<Transform>(capacity);

        public bool isCreated => m_Transforms != null;

        public void Dispose() => m_Transforms = null;
    }
}
