/*
 * Turns an IR tree or a graph of states into bytecode plus the entry data needed to start it.
 * CompileTree runs the IR's storage pass before its emit pass and collects a CompileResults.
 * CompileResults holds the bytecode, stack size and starting op index, byte offset and state code,
 * and copies them into a Packed struct through a Builder or a BlobBuilder. StateMachineBuilder
 * collects nodes with their menus, transitions and start actions. Build then lays out a fixed run
 * of ops per state and links the transitions with jump targets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Bounce;
using BSR;
using Bounce.ManagedCollections;
using Spaghet.Compiler.IntermediateRepresentation;
using Spaghet.Runtime;
using Unity.Collections;
using UnityEngine;
using BrDataFormat;

namespace Spaghet.Compiler
{
    public static class Compiler
    {
        /// <summary>
        /// 65535, the same bound the CompileResults constructor asserts on the bytecode length.
        /// </summary>
        public const int MaxProgramLength = ushort.MaxValue;
        
        public static CompileResults CompileTree(IR ir)
        {
            var slotAllocator = new StackSlotAllocator();
            // The CodeWriter's Temp memory is released when the method returns, after GetResults
            // has produced the results.
            using var code = new CodeWriter(Allocator.Temp);
            
            // Storage must come before Compile: AllocateStorage fills each node's Destinations and
            // turns them into byte offsets, and Compile writes those addresses into the bytecode.
            ir.AllocateStorage(slotAllocator);
            ir.Compile(code);
            
            return code.GetResults(slotAllocator);
        }
    }
    public class CompileResults
    {
        public readonly object        DebugRepresentation;
        public readonly byte[]        Instructions;
        public readonly ushort        StackSize;
        public readonly ushort        StartingOpIndex;
        public readonly ushort        StartingOpByteOffset;
        public readonly ushort        StartingStateCode;

        public CompileResults(
            object        debugRepresentation,
            byte[]        instructions,
            ushort        stackSize,
            ushort        startingOpIndex,
            ushort        startingOpByteOffset,
            ushort        startingStateCode)
        {
            // The start op index and byte offset are ushort values, so the hard assert stops
            // bytecode longer than 65535 bytes here.
            BDebug.AssertHard(instructions.Length <= ushort.MaxValue, $"Bytecode is too long. Max allowed length is {ushort.MaxValue}");
            DebugRepresentation  = debugRepresentation;
            Instructions         = instructions;
            StackSize            = stackSize;
            StartingOpIndex      = startingOpIndex;
            StartingOpByteOffset = startingOpByteOffset;
            StartingStateCode    = startingStateCode;
        }


        /// <summary>
        /// Copies the four ushort fields into packed and hands the bytecode to builder.Pack for
        /// packed.Instructions.
        /// </summary>
        public void Pack<V>(ref Builder<V> builder, ref Packed packed) where V : unmanaged
        {
            packed.StackSize            = StackSize;
            packed.StartingOpIndex      = StartingOpIndex;
            packed.StartingOpByteOffset = StartingOpByteOffset;
            packed.StartingStateCode    = StartingStateCode;
            builder.Pack(ref packed.Instructions, Instructions);
        }

        /// <summary>
        /// Writes an empty program whose StartingStateCode is ushort.MaxValue, the value
        /// IsMarkedToRunAllSubAssetScripts checks for.
        /// </summary>
        public static void ConstructRunAll<V>(ref Builder<V> builder, ref Packed packed) where V : unmanaged
        {
            packed.StackSize            = 0;
            packed.StartingOpIndex      = 0;
            packed.StartingOpByteOffset = 0;
            packed.StartingStateCode    = ushort.MaxValue;
            
            builder.Pack(ref packed.Instructions, new byte[0]);
        }

        /// <summary>
        /// Like ConstructRunAll, but StartingStateCode is 0, so the packed script is not marked to
        /// run all sub asset scripts.
        /// </summary>
        public static void ConstructEmpty<V>(ref Builder<V> builder, ref Packed packed) where V : unmanaged
        {
            packed.StackSize            = 0;
            packed.StartingOpIndex      = 0;
            packed.StartingOpByteOffset = 0;
            packed.StartingStateCode    = 0;
            builder.Pack(ref packed.Instructions, new byte[0]);
        }

        /// <summary>
        /// ConstructRunAll for a script inside a blob asset: PlaceableData, the older placeable
        /// record, is built with a BlobBuilder.
        /// </summary>
        public static void ConstructRunAll(Unity.Entities.BlobBuilder builder, ref Packed packed)
        {
            packed.StackSize            = 0;
            packed.StartingOpIndex      = 0;
            packed.StartingOpByteOffset = 0;
            packed.StartingStateCode    = ushort.MaxValue;
            // Allocates a zero-length Instructions array in the blob, matching the empty byte
            // array written by the Builder overload.
            Bounce.BlobAssets.BlobBuilderBsrExtensions.Allocate(builder, ref packed.Instructions, 0);
        }

        /// <summary>
        /// ConstructEmpty for a script inside a blob asset (see the BlobBuilder ConstructRunAll).
        /// </summary>
        public static void ConstructEmpty(Unity.Entities.BlobBuilder builder, ref Packed packed)
        {
            packed.StackSize            = 0;
            packed.StartingOpIndex      = 0;
            packed.StartingOpByteOffset = 0;
            packed.StartingStateCode    = 0;
            Bounce.BlobAssets.BlobBuilderBsrExtensions.Allocate(builder, ref packed.Instructions, 0);
        }
        
        /// <summary>
        /// Flat form of a CompileResults; Instructions is filled by whichever builder packed it.
        /// </summary>
        public struct Packed
        {
            public ushort      StackSize;
            public ushort      StartingOpIndex;      
            public ushort      StartingOpByteOffset; 
            public ushort      StartingStateCode;
            public Array<byte> Instructions;

            /// <summary>
            /// ushort.MaxValue is set here only by the ConstructRunAll overloads; state codes
            /// written by StateMachineBuilder are node indices counted from 0.
            /// </summary>
            public bool IsMarkedToRunAllSubAssetScripts => StartingStateCode == ushort.MaxValue;
        }
    }

    public static class GlobalsHandler
    {
        /// <summary>
        /// A 32-bit value at offset 0 of global storage.
        /// </summary>
        public static readonly Ops.Address TimeAddress = Ops.Address.New(Ops.SizeCode.V32, Ops.LocationCode.Global, 0);
    }

    public class StateMachineBuilder
    {
        public enum Status
        {
            Success,
            Failed
        }
    }

    public class StateMachineBuilder<T> : StateMachineBuilder where T : class
    {
        /// <summary>
        /// Every state starts with three ops: SetExecutionStateCode, then ResetLocalTime or NoOp,
        /// then YieldTo. One JumpTarget follows for each transition, so a state with n transitions
        /// takes 3 + n ops.
        /// </summary>
        private const int _minOpsRequiredForState = 3;
        
        /// <summary>
        /// Each key maps to its menu, the keys of the nodes it can move to, and its start actions.
        /// Build takes this dictionary's enumeration order as the node index, which is also the
        /// state code.
        /// </summary>
        private readonly Dictionary<T, (Menu menu, T[] transitionsNodeKeys, StartStateActions startActions)> _nodeLookup = new Dictionary<T, (Menu, T[], StartStateActions)>();

        public void AddNode(T key, T[] transitionsNodeKeys, Menu menu, StartStateActions startActions)
        {
            // Adding an equal key again replaces the earlier entry.
            _nodeLookup[key] = (menu, transitionsNodeKeys, startActions);
        }

        /// <summary>
        /// Returns Failed with null results when startOpKey is not a node. Otherwise it returns the
        /// bytecode with menus and keys in node-index order, so states[i] and stateKeys[i] belong
        /// to state code i.
        /// </summary>
        public (Status compilerStatus, CompileResults instructions, Menu[] states, T[] stateKeys)  Build(
            T startOpKey)
        {
            var nodeInfo = _nodeLookup.ToArray();
            var nodeCount = nodeInfo.Length;
            var transitionIndices = new int[nodeCount][];
            var opIndexForNodeIndex = new int[nodeCount];

            // Keys are matched by reference here, not by equality.
            var startNodeIndex =
                nodeInfo.FindIndex(x => ReferenceEquals(x.Key, startOpKey));

            if (startNodeIndex == -1)
            {
                return (Status.Failed, null, null, null );
            }
            
            var menus = nodeInfo.MapArray(x => x.Value.menu);
            // A node without start actions gets the defaults, which reset local time.
            var startActions = nodeInfo.MapArray(x => x.Value.startActions ?? new StartStateActions());

            var nextOpIndex = 0;
            // build the op indices
            for(var i = 0; i < nodeCount; i++)
            {
                var transitionsNodeKeys = nodeInfo[i].Value.transitionsNodeKeys;
                // A transition to a key that is not a node gives index -1.
                transitionIndices[i] = transitionsNodeKeys.MapArray(x => nodeInfo.FindIndex(y => ReferenceEquals(y.Key, x)));
                // Example: node 0 with two transitions starts at op 0 and takes 5 ops. Node 1 then
                // starts at op 5, and with no transitions nextOpIndex ends at 8.
                opIndexForNodeIndex[i] = nextOpIndex;

                nextOpIndex += _minOpsRequiredForState + transitionsNodeKeys.Length;
            }

            using var h = new Ops.HandCompiler(Allocator.Temp, 0);      

            for ( ushort nodeIndex = 0; nodeIndex < nodeCount; nodeIndex++ )
            {
                var transitionNodeIndices = transitionIndices[nodeIndex];
                // The node index is written as this state's code.
                h.Write(Ops.SetExecutionStateCode.Op(nodeIndex));
                
                if (startActions[nodeIndex].ResetLocalTime == true)
                {
                    h.Write(Ops.ResetLocalTime.Op());
                }
                else
                {
                    h.Write(Ops.NoOp.Op);
                }
                
                // Convert.ToByte throws OverflowException for more than 255 transitions.
                h.Write(Ops.YieldTo.Op(Convert.ToByte(transitionNodeIndices.Length)));
                // write the INDICES of CHILDREN NODES 
                for ( int y = 0; y < transitionNodeIndices.Length; y++ )
                {
                    var nodeToJump = transitionNodeIndices[y]; 
                    // A transition to an unknown node (-1) jumps back to this state's own YieldTo
                    // op, its start plus 2; for node 1 starting at op 5 that is op 7. Targets are
                    // counted in ops as laid out by the first loop.
                    var opIndex    = nodeToJump == -1 ? -1 : opIndexForNodeIndex[nodeToJump];
                    var opByteOffset = (ushort)(opIndex == -1
                                                    ? opIndexForNodeIndex[nodeIndex] + _minOpsRequiredForState - 1
                                                    : opIndex);

                    h.Write(Ops.JumpTarget.From(opByteOffset));
                }
            }

            // The first argument is the op index of the start node's YieldTo (its start + 2), past
            // its SetExecutionStateCode and reset ops; the second is the start node index.
            var instructions = h.GetResults((ushort)( opIndexForNodeIndex[startNodeIndex] + _minOpsRequiredForState - 1 ), Convert.ToUInt16(startNodeIndex));

            return (Status.Success, instructions, menus, nodeInfo.MapArray(x => x.Key));

        }
    }

    /// <summary>
    /// Per-state options read when Build writes a state's ops. ResetLocalTime defaults to true,
    /// both here and when Build gets no actions for a node.
    /// </summary>
    [Serializable]
    public class StartStateActions
    {
        [SerializeField]
        public bool ResetLocalTime;

        public StartStateActions()
        {
            this.ResetLocalTime = true;
        }
    }

    /// <summary>
    /// Read-only map from string keys to StartStateActions; a Dictionary converts to it implicitly
    /// through FromDictionary.
    /// </summary>
    [Serializable]
    public class SerializableReadonlyStartActionMap : SerializableReadonlyMap<SerializableReadonlyStartActionMap, string, StartStateActions>
    {
        public static implicit operator SerializableReadonlyStartActionMap(Dictionary<string, StartStateActions> map)
        {
            return FromDictionary(map);
        }
    }
}
