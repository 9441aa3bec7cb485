using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Unity.Mathematics;

namespace BSR
{
    /// <summary>
    /// A 128-bit hash of a type's layout: its name and, field by field in declaration order, each
    /// field's name and type, down through nested structs. It changes when the
    /// stored layout changes and stays the same from run to run.
    /// </summary>
    public struct TypeHash
    {
        public uint4 Data;

        public static TypeHash CalculateStableTypeHash<T>() where T : unmanaged
        {
            var text = new StringBuilder();
            Describe(typeof(T), text, 0);
            var digest = MD5.HashData(Encoding.UTF8.GetBytes(text.ToString()));
            return new TypeHash
            {
                Data = new uint4(
                    BitConverter.ToUInt32(digest, 0),
                    BitConverter.ToUInt32(digest, 4),
                    BitConverter.ToUInt32(digest, 8),
                    BitConverter.ToUInt32(digest, 12)),
            };
        }

        private static void Describe(Type type, StringBuilder text, int depth)
        {
            text.Append(type.FullName).Append('{');
            if (!type.IsPrimitive && !type.IsEnum && !type.IsPointer && depth < 16)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    text.Append(field.Name).Append(':');
                    Describe(field.FieldType, text, depth + 1);
                }
            }
            text.Append('}');
        }
    }
}
