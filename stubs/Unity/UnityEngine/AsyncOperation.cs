// Stand-in for UnityEngine.AsyncOperation (engine core): an operation the stand-ins finish when they
// start it, so isDone is true from the first look; a coroutine yielding it goes on at once, and a
// completed handler added to a finished operation runs at once.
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
