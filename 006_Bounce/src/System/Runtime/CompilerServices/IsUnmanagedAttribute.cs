using System;

// ReSharper disable once CheckNamespace
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Lets the compiler express unmanaged constraints where the runtime lacks this type.
    /// </summary>
    internal sealed class IsUnmanagedAttribute : Attribute
    { }
}
