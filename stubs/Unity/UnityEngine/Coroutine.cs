// Stand-in for UnityEngine.Coroutine (engine core): a running IEnumerator with its nested routines,
// stepped by the player loop according to what it yields.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.LowLevel;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly string m_MethodName;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        int m_YieldFrame;
        bool m_YieldedAtEndOfFrame;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_MethodName = methodName;
            m_Stack.Push(routine);
        }

        /// <summary>Another coroutine that yields this one waits until it has finished.</summary>
        internal override bool KeepWaiting => !m_Done;

        /// <summary>
        /// Runs the routine up to its next yield. A yielded IEnumerator runs nested, at once; an
        /// exception ends the coroutine and is logged.
        /// </summary>
        internal void Advance()
        {
            while (!m_Done)
            {
                if (m_Stack.Count == 0)
                {
                    m_Done = true;
                    return;
                }
                IEnumerator top = m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    m_Done = true;
                    Debug.LogException(e);
                    return;
                }
                if (!more)
                {
                    m_Stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    m_Stack.Push(nested);
                    continue;
                }
                m_Wait = current;
                m_YieldFrame = Time.frameCount;
                m_YieldedAtEndOfFrame = PlayerLoop.InEndOfFrame;
                (current as YieldInstruction)?.BeginWait();
                return;
            }
        }

        /// <summary>
        /// Resumes the routine if its wait is over. Called after Update (endOfFrame false) and after
        /// LateUpdate (endOfFrame true). Waits other than WaitForEndOfFrame end no earlier than the next frame.
        /// </summary>
        internal void Step(bool endOfFrame)
        {
            if (m_Done) return;
            if (m_Wait is WaitForEndOfFrame)
            {
                if (!endOfFrame || (m_YieldFrame == Time.frameCount && m_YieldedAtEndOfFrame)) return;
            }
            else
            {
                if (endOfFrame || m_YieldFrame >= Time.frameCount) return;
                if (m_Wait is YieldInstruction instruction && instruction.KeepWaiting) return;
            }
            Advance();
        }
    }
}
