/*
 * Base of the IR tree, which is compiled in three passes that must run in order. SetupStorage
 * allocates stack slots into Destinations, ConvertAddresses rewrites them as byte offsets once all
 * stack sizes are known, and Compile emits ops. A node shared by several parents is set up once
 * and emitted once through the StorageSetup and Emitted flags, and converted once through the
 * visited set. MultiArgOpNode is the shape for an op whose inputs are compiled first and then
 * referenced by address.
 */
using System;
using System.Collections.Generic;
using Bounce;
using Bounce.ManagedCollections;
using Spaghet.Compiler.Ops;
using UnityEngine;
using Unity.Mathematics;

namespace Spaghet.Compiler.IntermediateRepresentation
{
    public abstract class IR
    {
        public object                     ASTNode;
        public abstract SpaghetType       Type { get; }
        /// <summary>
        /// Filled by SetupStorageImpl; a parent picks one entry by the int in its input tuple.
        /// </summary>
        public readonly List<Address>     Destinations = new List<Address>();
        /// <summary>
        /// Must equal the number of SetupStorage calls the node will get: one per parent, or one
        /// for a root passed to AllocateStorage. Each call decrements it, and the hard assert fails
        /// below zero, so the default -1 fails on the first call.
        /// </summary>
        public          int               RefCount     = -1;
        public          bool              Emitted      = false;
        public          bool              StorageSetup = false;

        internal abstract void SetupStorageImpl( StackSlotAllocator stackAllocator, List<Address> addresses );
        protected abstract void CompileImpl( CodeWriter output );

        public void AllocateStorage( StackSlotAllocator stackAllocator )
        {
            SetupStorage(stackAllocator);
            // Runs after the whole tree is set up, when the allocator's stack sizes are final.
            ConvertAddresses( stackAllocator.GetStackSizesInItems(), new HashSet<IR>() );
        }

        internal void SetupStorage( StackSlotAllocator stackAllocator )
        {
            if ( StorageSetup == false )
            {
                SetupStorageImpl( stackAllocator, Destinations );
                StorageSetup = true;
            }

            // Runs on every call, including calls that skip setup because another parent already
            // did it.
            RefCount--;
            BDebug.AssertHard(RefCount >= 0, "BUG: Invalid RefCount");
        }

        internal void ConvertAddresses(( uint storageOffset, uint indirectOffset ) offsets, HashSet<IR> visited)
        {
            // A node reached through several parents has its addresses converted only once.
            if ( !visited.Add( this ) )
            {
                return;
            }
           
           for (var i = 0; i < Destinations.Count; i++)
           {
               Destinations[i] = Destinations[i].ToByteOffsets(offsets);
           }
            
           ConvertAddressesImpl(offsets, visited );
        }
        
        protected virtual void ConvertAddressesImpl(( uint stack, uint global ) offsets, HashSet<IR> visited )
        {
            
        }

        public void Compile( CodeWriter output )
        {
            if ( Emitted == false )
            {
                CompileImpl( output );
                Emitted = true;
            }
        }
    }

    public abstract class MultiArgOpNode<T> : IR
        where T : unmanaged
    {
        private SpaghetType _type;
        private SizeCode _size;
        public  List<Tuple<IR, int>>       Inputs;
        public override     SpaghetType       Type   => _type;

        public MultiArgOpNode(SpaghetType type, SizeCode size)
        {
            // Void is rejected because SetupStorageImpl allocates a result slot of _size.
            if (type == SpaghetType.Void)
            {
                throw new Exception("MultiArgOpNode does not support returning void");
            }

            _type = type;
            _size = size;
        }

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            // Inputs get their storage first; then this node adds one slot for its own result as
            // index 0 of Destinations.
            Inputs.Map(x => x.Item1.SetupStorage(stackAllocator));
            addresses.Add(stackAllocator.GetSlot(_size));
        }

        protected override void ConvertAddressesImpl(( uint, uint ) offsets, HashSet<IR> visited)
        {
            for ( int ct = Inputs.Count, i = 0; i < ct; i++ )
            {
                Inputs[i].Item1.ConvertAddresses( offsets, visited );
            }
            ConvertAddresses(offsets, visited );
        }

        protected override void CompileImpl( CodeWriter output )
        {
            // Inputs are emitted before this op so their values exist when it reads them. The op
            // is followed by one address per input, taken from that input's Destinations at the
            // tuple's index.
            Inputs.Map( x => x.Item1.Compile( output ) );
            output.Write(GetOp());

            foreach (var j in Inputs)
            {
                output.Write(j.Item1.Destinations[j.Item2]);
            }
        }

        protected virtual T GetOp()
        {
            throw new NotImplementedException($"None {GetType().FullName} didnt override CompileImpl but also didnt implement GetOp");
        }
    }

}
