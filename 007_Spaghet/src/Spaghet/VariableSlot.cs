/*
 * Defines two untyped value slots: V128, which is 16 bytes stored as a uint4, and V32, which is 4
 * bytes stored as a uint. Values go in and come out by reinterpreting raw bits through unsafe
 * pointer casts, with no numeric conversion. The int, float, int3 and float3 conversions widen the
 * value to four lanes, with unused lanes set to zero. From<T> copies any unmanaged value into the
 * first bytes of a zeroed slot after asserting that it fits. The V32 overloads of V128.From pack
 * up to four 32-bit values into lanes in argument order. Debugger views show the same bits read as
 * ints and as floats.
 */
using System.Diagnostics;
using Bounce;
using Unity.Mathematics;
 
namespace Spaghet
{
    /// <summary>
    ///     A slot for a variable that is not stored in the register array, rather inline here.
    /// </summary>
    [DebuggerTypeProxy(typeof(V128DebugView))]
    public struct V128
    {
        /// <summary>
        /// Shows the first three lanes both as int3 and as float3, because the slot stores no type.
        /// </summary>
        internal class V128DebugView
        {
            private V128 _val;
            public V128DebugView(V128 v128)
            {
                _val = v128;
            }

            public int3    Int3 => _val.As<int3>();
            public float3 Float3 => _val.As<float3>();
        }

        /// <summary>
        /// 16 bytes, viewed as four 32-bit lanes.
        /// </summary>
        private uint4 data;

        /// <summary>
        /// Reads the bytes at the start of the slot as T without conversion. For example, a slot
        /// made from 1.5f read with As&lt;int&gt;() gives the float's bit pattern, not 1.
        /// </summary>
        public unsafe T As<T>() where T : unmanaged
        {
            fixed (V128* ptr = &this)
            {
                return *( T* )ptr;
            }
        }
        public static unsafe implicit operator V128( int v )
        {
            // Lane 0 holds v and the other lanes are zero, so As<int3>() gives (v, 0, 0).
            var t = math.int4( v, 0, 0, 0 );
            return *( V128* )&t;
        }

        public static unsafe implicit operator V128( float v )
        {
            var t = math.float4( v, 0, 0, 0 );
            return *( V128* )&t;
        }

        public static unsafe implicit operator V128( int3 v )
        {
            // The fourth lane is zero, so a slot made from an int3 or float3 reads back the same
            // through As<int3>() or As<float3>().
            var t = math.int4( v, 0 );
            return *( V128* )&t;
        }

        public static unsafe implicit operator V128( float3 v )
        {
            var t = math.float4( v, 0 );
            return *( V128* )&t;
        }

        public static unsafe V128 From<T>(ref T v) where T : unmanaged
        {
            // Bytes past sizeof(T) stay zero from new V128(). For example, a float2 fills 8 bytes
            // and leaves 8 bytes zero.
            BDebug.AssertHard(sizeof(T) <= sizeof(V128));
            V128 res = new V128();
            *( T* )& res        = v;
            return res;
        }
        
        /// <summary>
        /// A by-value twin of the ref overload that gives the same result.
        /// </summary>
        public static unsafe V128 From<T>( T v ) where T : unmanaged
        {
            BDebug.AssertHard( sizeof( T ) <= sizeof( V128 ) );
            var res = new V128();
            *( T* )& res        = v;
            return res;
        }

        /// <summary>
        /// Lanes are filled in argument order, and any lane not passed stays zero. For example,
        /// From(a, b) gives lanes a, b, 0, 0.
        /// </summary>
        public static unsafe V128 From(ref V32 a)
        {
            V128 v = new V128();
            var dptr = ((V32*)&v);
            *dptr = a;
            return v;
        }
        public static unsafe V128 From(ref V32 a, ref V32 b)
        {
            V128 v = new V128();
            var dptr = ((V32*)&v);
            *dptr = a;
            *( dptr+1 ) = b;
            return v;
        }
        public static unsafe V128 From(ref V32 a, ref V32 b, ref V32 c)
        {
            V128 v = new V128();
            var dptr = ((V32*)&v);
            *dptr = a;
            *( dptr+1 ) = b;
            *( dptr+2 ) = c;
            return v;
        }
        public static unsafe V128 From(ref V32 a, ref V32 b, ref V32 c, ref V32 d)
        {
            V128 v = new V128();
            var dptr = ((V32*)&v);
            *dptr = a;
            *( dptr+1 ) = b;
            *( dptr+2 ) = c;
            *( dptr+3 ) = d;
            return v;
        }
        
        /// <summary>
        /// By-value counterparts of the ref overloads, with the same lane order and zero fill.
        /// </summary>
        public static unsafe V128 From(V32 a)
        {
            V128 v = new V128();
            var dptr = ((V32*)&v);
            *dptr = a;
            return v;
        }
        public static unsafe V128 From(V32 a, V32 b)
        {
            V128 v = new V128();
            var dptr = ((V32*)&v);
            *dptr = a;
            *( dptr+1 ) = b;
            return v;
        }
        public static unsafe V128 From(V32 a, V32 b, V32 c)
        {
            V128 v = new V128();
            var dptr = ((V32*)&v);
            *dptr = a;
            *( dptr+1 ) = b;
            *( dptr+2 ) = c;
            return v;
        }
        public static unsafe V128 From(V32 a, V32 b, V32 c, V32 d)
        {
            V128 v = new V128();
            var dptr = ((V32*)&v);
            *dptr = a;
            *( dptr+1 ) = b;
            *( dptr+2 ) = c;
            *( dptr+3 ) = d;
            return v;
        }
    }

    [DebuggerTypeProxy(typeof(V32DebugView))]
    public struct V32
    {
        internal class V32DebugView
        {
            private V32 _val;
            public V32DebugView(V32 v32)
            {
                _val = v32;
            }

            public int Int => _val.As<int>();
            public float Float => _val.As<float>();
        }

        /// <summary>
        /// A single 32-bit lane.
        /// </summary>
        private uint data;

        public unsafe T As<T>() where T : unmanaged
        {
            fixed (V32* ptr = &this)
            {
                return *(T*)ptr;
            }
        }
        /// <summary>
        /// The bits are copied unchanged, so int 1 and float 1f give different slots.
        /// </summary>
        public static unsafe implicit operator V32( int v )
        {
            return *( V32* )&v;
        }

        public static unsafe implicit operator V32( float v )
        {
            return *( V32* )&v;
        }

        public static unsafe V32 From<T>(ref T v) where T : unmanaged
        {
            // Types smaller than 4 bytes fill the first bytes and leave the rest zero.
            BDebug.AssertHard(sizeof(T) <= sizeof(V32));
            V32 res = new V32();
            *( T* )& res        = v;
            return res;
        }
        
        public static unsafe V32 From<T>( T v ) where T : unmanaged
        {
            BDebug.AssertHard( sizeof( T ) <= sizeof( V32 ) );
            var res = new V32();
            *( T* )& res        = v;
            return res;
        }
    }
}
