/*
 * Holds a 128-bit xxHash3 digest of a compiled script's instruction bytes as a uint4, so two
 * scripts count as equal only when all four 32-bit parts match.
 */
using System;
using System.Runtime.CompilerServices;
using Spaghet.Compiler;
using static BrSerialize;
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;

namespace Spaghet.Runtime
{
    /// <summary>
    /// A 128-bit hash of a compiled script's instructions
    /// </summary>
    public readonly struct ScriptHash : IEquatable<ScriptHash>
    {
        public readonly uint4 AsUInt4;
        ScriptHash(uint4 hash) => AsUInt4 = hash;

        public ScriptHash(uint a, uint b, uint c, uint d) => AsUInt4 = new uint4(a,b,c,d);

        public unsafe static ScriptHash HashSpaghetScript(CompileResults compileResults)
        {
            // Pins the managed instruction array so the pointer stays valid while its whole byte
            // length is hashed.
            fixed(byte* pInstr = compileResults.Instructions)
            {
                return new ScriptHash(
                    Unity.Collections.xxHash3.Hash128(pInstr, compileResults.Instructions.Length));
            }
        }

        public bool Equals(ScriptHash other) => AsUInt4.Equals(other.AsUInt4);
    }
    
}
