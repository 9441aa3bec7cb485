// Stand-in for UnityEngine.LowLevel.PlayerLoop (engine core): the engine's frame loop. It keeps the scene
// objects, scripts, coroutines, Invoke calls and pending Destroy calls, and RunFrame runs one frame:
// time, scene loads and unloads, Start, FixedUpdate, Update, playing timelines, Invoke, coroutines, async continuations, LateUpdate,
// the render pipeline the Start program gives, end-of-frame coroutines, destroys.
// The Start program and tests call RunFrame; it is not an engine API.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace UnityEngine.LowLevel
{
    public static class PlayerLoop
    {
        sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string MethodName;
            public float Time;
            public float RepeatRate;
            public bool Cancelled;
        }

        static readonly object s_Lock = new object();
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float time)> s_PendingDestroys = new List<(Object, float)>();
        static readonly Stopwatch s_FrameClock = new Stopwatch();
        static float s_FixedTimeAccumulator;

        /// <summary>True while end-of-frame coroutines run.</summary>
        internal static bool InEndOfFrame { get; private set; }

        /// <summary>True while a frame runs; input given between frames belongs to the next frame.</summary>
        internal static bool InFrame { get; private set; }

        /// <summary>Set by Application.Quit: the program stops running frames.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>
        /// For the scene loader: each serialized field of an engine-object type that is still null gets a
        /// blank object of its type. Call it while the GameObject is inactive, before Awake.
        /// </summary>
        public static void FillSerializedReferences(Object target) => BlankObjects.FillSerializedFields(target);

        /// <summary>
        /// For the Start program: the builder that creates the objects of the scene of that name when it loads
        /// (scene files are not written).
        /// </summary>
        public static void RegisterSceneBuilder(string sceneName, Action build) => SceneManagement.SceneManager.RegisterBuilder(sceneName, build);

        /// <summary>
        /// For the Start program: the builder that makes the prefab the code loads from Resources at that path (prefab
        /// files are not written). What it makes is an asset, out of the scene; it is built when first loaded.
        /// </summary>
        public static void RegisterPrefabBuilder(string path, Func<GameObject> build) => Resources.RegisterBuilder(path, build);

        static Action s_RenderPipeline;

        /// <summary>
        /// For the Start program: the game's render pipeline (not in the parts), run each frame after LateUpdate and
        /// before the end-of-frame coroutines, where the engine renders. What the GPU would draw stays with the renderer stand-in.
        /// </summary>
        public static void RegisterRenderPipeline(Action render) => s_RenderPipeline = render;

        internal static void RegisterGameObject(GameObject go) { lock (s_Lock) s_GameObjects.Add(go); }
        internal static void UnregisterGameObject(GameObject go) { lock (s_Lock) s_GameObjects.Remove(go); }
        internal static void RegisterBehaviour(MonoBehaviour behaviour) { lock (s_Lock) s_Behaviours.Add(behaviour); }
        internal static void UnregisterBehaviour(MonoBehaviour behaviour) { lock (s_Lock) s_Behaviours.Remove(behaviour); }
        internal static void RegisterCoroutine(Coroutine coroutine) { lock (s_Lock) s_Coroutines.Add(coroutine); }

        static readonly List<Playables.PlayableDirector> s_Directors = new List<Playables.PlayableDirector>();

        /// <summary>A director that plays: its time moves on each frame.</summary>
        internal static void RegisterDirector(Playables.PlayableDirector director)
        {
            lock (s_Lock)
                if (!s_Directors.Contains(director)) s_Directors.Add(director);
        }

        /// <summary>A snapshot of the scene's live GameObjects, in creation order.</summary>
        internal static GameObject[] SceneObjects() { lock (s_Lock) return s_GameObjects.ToArray(); }

        static readonly Dictionary<Type, int> s_ExecutionOrder = new Dictionary<Type, int>();

        /// <summary>The scripts in [DefaultExecutionOrder] order, then in the order they were added.</summary>
        static MonoBehaviour[] Behaviours()
        {
            lock (s_Lock)
            {
                var ordered = new List<MonoBehaviour>(s_Behaviours);
                // List.Sort is not stable: the index keeps equal orders in adding order.
                var index = new Dictionary<MonoBehaviour, int>(ReferenceEqualityComparer.Instance);
                for (int i = 0; i < ordered.Count; i++) index[ordered[i]] = i;
                ordered.Sort((a, b) =>
                {
                    int c = ExecutionOrder(a.GetType()).CompareTo(ExecutionOrder(b.GetType()));
                    return c != 0 ? c : index[a].CompareTo(index[b]);
                });
                return ordered.ToArray();
            }
        }

        static int ExecutionOrder(Type type)
        {
            if (!s_ExecutionOrder.TryGetValue(type, out int order))
            {
                var attribute = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
                order = attribute?.order ?? 0;
                s_ExecutionOrder[type] = order;
            }
            return order;
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            lock (s_Lock) s_PendingDestroys.Add((obj, Time.time + delay));
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
        {
            lock (s_Lock)
                s_Invokes.Add(new InvokeEntry { Owner = owner, MethodName = methodName, Time = Time.time + time, RepeatRate = repeatRate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string methodName)
        {
            lock (s_Lock)
                foreach (InvokeEntry entry in s_Invokes)
                    if (ReferenceEquals(entry.Owner, owner) && (methodName == null || entry.MethodName == methodName))
                        entry.Cancelled = true;
        }

        internal static bool IsInvoking(MonoBehaviour owner, string methodName)
        {
            lock (s_Lock)
                foreach (InvokeEntry entry in s_Invokes)
                    if (!entry.Cancelled && ReferenceEquals(entry.Owner, owner) && (methodName == null || entry.MethodName == methodName))
                        return true;
            return false;
        }

        /// <summary>Runs one frame; game time advances by the real time since the last frame.</summary>
        public static void RunFrame()
        {
            float elapsed = s_FrameClock.IsRunning ? (float)s_FrameClock.Elapsed.TotalSeconds : 0f;
            s_FrameClock.Restart();
            RunFrame(elapsed);
        }

        /// <summary>Runs one frame with the given unscaled frame time in seconds.</summary>
        public static void RunFrame(float unscaledDeltaTime)
        {
            InFrame = true;
            try
            {
                RunFrameSteps(unscaledDeltaTime);
            }
            finally
            {
                InFrame = false;
            }
        }

        static void RunFrameSteps(float unscaledDeltaTime)
        {
            UnitySynchronizationContext.InitializeOnMainThread();
            Time.frameCount++;
            Time.unscaledDeltaTime = unscaledDeltaTime;
            Time.unscaledTime += unscaledDeltaTime;
            Time.deltaTime = Math.Min(unscaledDeltaTime, Time.maximumDeltaTime) * Time.timeScale;
            Time.time += Time.deltaTime;

            // Scene loads and unloads asked for since the last frame.
            SceneManagement.SceneManager.RunPending();

            // Start, once, before the first Update of each enabled script.
            foreach (MonoBehaviour b in Behaviours())
            {
                if (!b.m_Started && b.m_EnabledCalled && !b.m_Destroyed)
                {
                    b.m_Started = true;
                    b.SendMessageInternal("Start");
                }
            }

            if (Time.fixedDeltaTime > 0f)
            {
                s_FixedTimeAccumulator += Time.deltaTime;
                while (s_FixedTimeAccumulator >= Time.fixedDeltaTime)
                {
                    s_FixedTimeAccumulator -= Time.fixedDeltaTime;
                    CallOnRunning("FixedUpdate");
                }
            }

            CallOnRunning("Update");
            Playables.PlayableDirector[] directors;
            lock (s_Lock) directors = s_Directors.ToArray();
            foreach (Playables.PlayableDirector director in directors)
                if (!director.Advance(Time.deltaTime)) lock (s_Lock) s_Directors.Remove(director);
            RunInvokes();
            StepCoroutines(false);
            // Continuations of async methods posted to the main thread.
            UnitySynchronizationContext.ExecuteTasks();
            CallOnRunning("LateUpdate");
            try
            {
                s_RenderPipeline?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            InEndOfFrame = true;
            try
            {
                StepCoroutines(true);
            }
            finally
            {
                InEndOfFrame = false;
            }

            RunPendingDestroys();
        }

        static void CallOnRunning(string message)
        {
            foreach (MonoBehaviour b in Behaviours())
                if (b.m_Started && b.m_EnabledCalled && !b.m_Destroyed)
                    b.SendMessageInternal(message);
        }

        static void RunInvokes()
        {
            InvokeEntry[] due;
            lock (s_Lock)
            {
                s_Invokes.RemoveAll(e => e.Cancelled || e.Owner.m_Destroyed);
                due = s_Invokes.FindAll(e => e.Time <= Time.time).ToArray();
            }
            foreach (InvokeEntry entry in due)
            {
                if (entry.Cancelled || entry.Owner.m_Destroyed) continue;
                if (entry.RepeatRate > 0f) entry.Time += entry.RepeatRate;
                else entry.Cancelled = true;
                if (entry.Owner.gameObject.IsLive)
                    entry.Owner.SendMessageInternal(entry.MethodName);
            }
        }

        static void StepCoroutines(bool endOfFrame)
        {
            Coroutine[] running;
            lock (s_Lock)
            {
                s_Coroutines.RemoveAll(c => c.m_Done);
                running = s_Coroutines.ToArray();
            }
            foreach (Coroutine c in running)
            {
                c.Step(endOfFrame);
                if (c.m_Done) c.m_Owner.m_Coroutines.Remove(c);
            }
        }

        static void RunPendingDestroys()
        {
            List<Object> due = new List<Object>();
            lock (s_Lock)
            {
                for (int i = 0; i < s_PendingDestroys.Count; i++)
                {
                    if (s_PendingDestroys[i].time <= Time.time)
                    {
                        due.Add(s_PendingDestroys[i].obj);
                        s_PendingDestroys.RemoveAt(i--);
                    }
                }
            }
            foreach (Object obj in due)
                if (!obj.m_Destroyed) obj.DestroyNow();
        }
    }
}
