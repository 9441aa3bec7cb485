// Stand-in for Unity.Entities.TypeHash (Entities package): real; a 64-bit FNV-1a hash of a type's name (namespace and generic arguments, no assembly version) and, for value types, of its instance fields' names and types, the same on every run.
using System;
using System.Reflection;

namespace Unity.Entities
{
    public static class TypeHash
    {
        private const ulong FnvOffset = 14695981039346656037UL;
        private const ulong FnvPrime = 1099511628211UL;

        public static ulong CalculateStableTypeHash(Type type)
        {
            var hash = Combine(FnvOffset, type.ToString());
            if (!type.IsValueType || type.IsPrimitive || type.IsEnum || type.IsPointer)
                return hash;

            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                hash = Combine(hash, field.Name);
                hash = Combine(hash, CalculateStableTypeHash(field.FieldType));
            }
            return hash;
        }

        private static ulong Combine(ulong hash, string text)
        {
            foreach (var c in text)
            {
                hash = (hash ^ (byte)c) * FnvPrime;
                hash = (hash ^ (byte)(c >> 8)) * FnvPrime;
            }
            return hash;
        }

        private static ulong Combine(ulong hash, ulong value)
        {
            for (var i = 0; i < 8; i++)
            {
                hash = (hash ^ (byte)(value >> (8 * i))) * FnvPrime;
            }
            return hash;
        }
    }
}
