// Stand-in for UnityEngine.ISerializationCallbackReceiver (engine core): interface of objects told before the engine serializes them and after it deserializes them; the stand-ins serialize nothing of their own.
using System;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
