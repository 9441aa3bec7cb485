// Stand-in helper for Unity.Jobs (Unity engine): after a job has run, disposes its fields marked [DeallocateOnJobCompletion], as the job system does.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Unity.Collections;

namespace Unity.Jobs
{
    internal static class JobDeallocation
    {
        static readonly ConcurrentDictionary<Type, FieldInfo[]> s_Fields = new ConcurrentDictionary<Type, FieldInfo[]>();

        public static void AfterRun<T>(ref T jobData) where T : struct
        {
            var fields = s_Fields.GetOrAdd(typeof(T), t => t
                .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => f.IsDefined(typeof(DeallocateOnJobCompletionAttribute), false))
                .ToArray());
            if (fields.Length == 0)
                return;
            object boxed = jobData;
            foreach (var field in fields)
            {
                if (field.GetValue(boxed) is IDisposable disposable)
                    disposable.Dispose();
            }
        }
    }
}
