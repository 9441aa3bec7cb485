// Stand-in for AsyncOperationHandle<TObject> (Addressables / resource manager package): a finished operation with its result; a handler added to Completed is called at once.
using System;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(TObject result) => Result = result;

        public TObject Result { get; }

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add => value?.Invoke(this);
            remove { }
        }
    }
}
