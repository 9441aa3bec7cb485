// Stand-in for Unity.Burst.BurstCompiler (Unity.Burst): nothing is compiled; each "compiled" method is a managed delegate, kept alive, whose real native entry point is handed out.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Unity.Burst
{
    public static unsafe class BurstCompiler
    {
        // The delegates behind handed-out pointers must never be collected.
        static readonly List<Delegate> s_KeptAlive = new List<Delegate>();

        static IntPtr KeepAndGetPointer(Delegate d)
        {
            lock (s_KeptAlive)
                s_KeptAlive.Add(d);
            return Marshal.GetFunctionPointerForDelegate(d);
        }

        public static FunctionPointer<T> CompileFunctionPointer<T>(T delegateMethod) where T : class
        {
            var d = delegateMethod as Delegate ?? throw new ArgumentException($"{typeof(T)} is not a delegate type", nameof(delegateMethod));
            return new FunctionPointer<T>(KeepAndGetPointer(d), delegateMethod);
        }

        // Registers managedMethodHandle as the body behind burstMethodHandle; the returned value is the entry point.
        public static IntPtr CompileILPPMethod(RuntimeMethodHandle burstMethodHandle, RuntimeMethodHandle managedMethodHandle, RuntimeTypeHandle delegateTypeHandle)
        {
            var method = (MethodInfo)MethodBase.GetMethodFromHandle(managedMethodHandle);
            var delegateType = Type.GetTypeFromHandle(delegateTypeHandle);
            return KeepAndGetPointer(method.CreateDelegate(delegateType));
        }

        public static void* GetILPPMethodFunctionPointer(IntPtr ilppMethod) => (void*)ilppMethod;

        // A static method compiled without a delegate type: its managed entry point.
        public static void* CompileUnsafeStaticMethod(RuntimeMethodHandle handle) => (void*)handle.GetFunctionPointer();
    }
}
