// Stand-in for UnityEngine.AsyncOperation (engine core): an operation of the stand-ins; the asset loads finish
// when they start, a scene unload at the start of the next frame. A coroutine yielding it waits until it is done,
// and a completed handler runs when it is done (at once if it already is).
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_Completed;
        bool m_IsDone;

        public bool isDone
        {
            get => m_IsDone;
            internal set
            {
                m_IsDone = value;
                if (!value) return;
                var completed = m_Completed;
                m_Completed = null;
                completed?.Invoke(this);
            }
        }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value?.Invoke(this);
                else m_Completed += value;
            }
            remove => m_Completed -= value;
        }

        internal override bool KeepWaiting => !isDone;
    }
}
