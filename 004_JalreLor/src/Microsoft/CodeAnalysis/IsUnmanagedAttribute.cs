/*
 * Declares two empty internal marker attributes, one in Microsoft.CodeAnalysis and one in
 * System.Runtime.CompilerServices.
 */
using System;
using System.Runtime.CompilerServices;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute
    {

    }
}

namespace System.Runtime.CompilerServices
{
    internal sealed class IsUnmanagedAttribute : Attribute
    {

    }
}
