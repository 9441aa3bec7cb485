/*
 * Stores an unmanaged T in Unity-serializable form as its raw bytes plus a stable hash of T's
 * definition, and won't reinterpret bytes saved under a different hash. The class copies T into a
 * byte array in OnBeforeSerialize and back in OnAfterDeserialize, resetting to default with an
 * error on a hash mismatch. The 16-byte struct keeps the bytes in a uint4 and checks the hash only
 * when converted back to T. Both constructors are private, so values enter through the implicit
 * conversion from T.
 */
using System;
using Bounce.Unmanaged;
using UnityEngine;
using Unity.Collections;
using Unity.Mathematics;

[Serializable]
public sealed class SerializedUnmanaged<T> : ISerializationCallbackReceiver where T : unmanaged
{
    /// <summary>
    /// Hash of T at the time _dataBytes was filled. It is compared with DATA_TYPE_HASH on load.
    /// </summary>
    [SerializeField, HideInInspector] private uint4 _lastTypeHash;
    [SerializeField, HideInInspector] private byte[] _dataBytes;

    private static readonly unsafe int  DATA_BYTE_SIZE= sizeof(T);
    private static readonly uint4  DATA_TYPE_HASH= CalcTypeHash();

    /// <summary>
    /// The live value. As a private field without SerializeField, Unity does not serialize it; it
    /// is only mirrored into _dataBytes.
    /// </summary>
    private T _data;
    
    private SerializedUnmanaged(T data)
    {
        _data= data;
        // Fills _dataBytes immediately, so a new instance holds its bytes from the start.
        OnBeforeSerialize();
    }

    public unsafe void OnBeforeSerialize()
    {
        // A buffer saved under another hash may have a different length, so it is replaced with
        // one of sizeof(T) bytes.
        if (_dataBytes == null || !DATA_TYPE_HASH.Equals(_lastTypeHash))
        {
            _dataBytes= new byte[DATA_BYTE_SIZE];
            _lastTypeHash= DATA_TYPE_HASH;
        }

        // Pins the array and writes T's bytes into it in place.
        fixed(byte* dataBytesPtr= _dataBytes)
        {
            *(T*)dataBytesPtr= _data;
        }
    }
    public unsafe void OnAfterDeserialize()
    {
        if (_dataBytes == null)
        {
            _data= default(T);
            _lastTypeHash= DATA_TYPE_HASH;
        }
        else
        if (!DATA_TYPE_HASH.Equals(_lastTypeHash))
        {
            Debug.LogError($"The definition of {typeof(T)} has changed. Resetting value to default");
            _data= default(T);
            _lastTypeHash= DATA_TYPE_HASH;
        }
        else
        {
            fixed(byte* dataBytesPtr= _dataBytes)
            {
                _data= *(T*)dataBytesPtr;
            }
        }
    } 

    private static uint4 CalcTypeHash()
    {
        return BSR.TypeHash.CalculateStableTypeHash<T>().Data;
    }
    public static implicit operator T(SerializedUnmanaged<T> src) 
    {
        return src._data;
    }
    public static implicit operator SerializedUnmanaged<T>(T src) 
    {
        return new SerializedUnmanaged<T>(src);
    }    
}
[Serializable]
public struct SerializedUnmanaged16<T> where T : unmanaged
{
    private const int REQUIRED_DATA_BYTE_SIZE= 16;
    private static readonly unsafe int  DATA_BYTE_SIZE= sizeof(T);
    private static readonly uint4  DATA_TYPE_HASH= CalcTypeHash();

    [SerializeField, HideInInspector] private uint4 _dataRaw;
    [SerializeField, HideInInspector] private uint4 _lastTypeHash;
    
    private unsafe SerializedUnmanaged16(T data)
    {
        // Reading &data as a uint4 covers T exactly only when T is 16 bytes, hence this hard
        // assert.
        Bounce.BDebug.AssertHard(DATA_BYTE_SIZE == REQUIRED_DATA_BYTE_SIZE);
        _dataRaw= *(uint4*)&data;
        _lastTypeHash= DATA_TYPE_HASH;
    }

    private static uint4 CalcTypeHash()
    {
        return BSR.TypeHash.CalculateStableTypeHash<T>().Data;
    } 
    public static implicit operator T(SerializedUnmanaged16<T> src) 
    {
        // The conversion back repeats the size check because a default struct never went through
        // the constructor.
        if (DATA_BYTE_SIZE != REQUIRED_DATA_BYTE_SIZE) 
        {
            var msg= $"The size of {typeof(T)} is not {REQUIRED_DATA_BYTE_SIZE}. Returning default";
            Debug.LogError(msg);            
            return default(T); 
        }

        if (!DATA_TYPE_HASH.Equals(src._lastTypeHash))
        {
            // A default-initialized struct has zero data and a zero hash, so it yields default(T)
            // without logging.
            if (src._dataRaw.Equals(new uint4()) && src._lastTypeHash.Equals(new uint4()))
            {
                return default(T);
            }

            // Types implementing IUnsafelyCastsForSizedUnmanagedSerializers get the stored 16
            // bytes read as the current T, with a warning. Other types get default(T) and an
            // error.
            if (typeof(IUnsafelyCastsForSizedUnmanagedSerializers).IsAssignableFrom(typeof(T)))
            {
                Debug.LogWarning($"The definition of {typeof(T)} has changed. Casting unsafely");
                unsafe 
                {
                    return *(T*)&src._dataRaw;
                }
            }
            else 
            {
                 Debug.LogError($"The definition of {typeof(T)} has changed. Returning default");
                 return default(T);
            }
        }
        else 
        {
            unsafe 
            {
                return *(T*)&src._dataRaw;
            }
        }
        
        
    }
    public static implicit operator SerializedUnmanaged16<T>(T src) 
    {
        return new SerializedUnmanaged16<T>(src);
    }    
}
