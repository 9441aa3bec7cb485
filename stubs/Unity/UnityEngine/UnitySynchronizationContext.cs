// Stand-in for UnityEngine.UnitySynchronizationContext (engine core): the main thread's synchronization context. Work
// posted to it (the continuations of the game's async methods) runs on the main thread when the player loop runs the
// frame, as the engine does; the player loop installs it on the thread that runs frames, if that thread has none.
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback callback, object state, ManualResetEventSlim done)> m_Queue =
            new ConcurrentQueue<(SendOrPostCallback, object, ManualResetEventSlim)>();
        readonly int m_MainThreadId = Thread.CurrentThread.ManagedThreadId;

        internal static void InitializeOnMainThread()
        {
            if (Current == null) SetSynchronizationContext(new UnitySynchronizationContext());
        }

        public override void Post(SendOrPostCallback d, object state) => m_Queue.Enqueue((d, state, null));

        /// <summary>On the main thread it runs at once; from another thread it waits for the next frame to run it.</summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == m_MainThreadId)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            m_Queue.Enqueue((d, state, done));
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the work posted so far; an exception is logged, as the engine does.</summary>
        internal static void ExecuteTasks()
        {
            if (!(Current is UnitySynchronizationContext context)) return;
            int count = context.m_Queue.Count;
            for (int i = 0; i < count && context.m_Queue.TryDequeue(out var work); i++)
            {
                try
                {
                    work.callback(work.state);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
                finally
                {
                    work.done?.Set();
                }
            }
        }
    }
}
