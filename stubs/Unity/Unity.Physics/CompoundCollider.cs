// Stand-in for CompoundCollider (com.unity.physics): a blob holding copies of its child colliders with their placements; the queries walk the children.
using Unity.Collections;
using Unity.Mathematics;

namespace Unity.Physics
{
    public unsafe struct CompoundCollider
    {
        public struct ColliderBlobInstance
        {
            public RigidTransform CompoundFromChild;
            public PhysicsBlobReference<Collider> Collider;
        }

        public struct Child
        {
            public RigidTransform CompoundFromChild;
            // Offset from this entry to the child's copy, so a copied blob stays valid.
            internal long m_ColliderOffset;
            public Collider* Collider => (Collider*)((byte*)System.Runtime.CompilerServices.Unsafe.AsPointer(ref this) + m_ColliderOffset);
        }

        /// <summary>The children, indexed by reference.</summary>
        public struct ChildArray
        {
            internal Child* m_Ptr;
            internal int m_Length;
            public int Length => m_Length;
            public ref Child this[int index]
            {
                get
                {
                    if ((uint)index >= (uint)m_Length) throw new System.IndexOutOfRangeException($"Child {index} out of range of {m_Length}");
                    return ref m_Ptr[index];
                }
            }
        }

        internal ColliderHeader m_Header;
        internal int m_NumChildren;
        internal int m_ChildrenOffset;

        public ColliderType Type => m_Header.Type;

        public CollisionFilter Filter
        {
            get => m_Header.Filter;
            set => m_Header.Filter = value;
        }

        public int NumChildren => m_NumChildren;

        public ChildArray Children => new ChildArray
        {
            m_Ptr = (Child*)((byte*)System.Runtime.CompilerServices.Unsafe.AsPointer(ref this) + m_ChildrenOffset),
            m_Length = m_NumChildren
        };

        public static PhysicsBlobReference<Collider> Create(NativeList<ColliderBlobInstance> children) => Create(children.AsArray());

        /// <summary>
        /// Copies every child blob into the new blob, so the compound stays valid on its own. Its
        /// filter is the union of the children's filters.
        /// </summary>
        public static PhysicsBlobReference<Collider> Create(NativeArray<ColliderBlobInstance> children)
        {
            int headSize = (sizeof(CompoundCollider) + 15) & ~15;
            int childBytes = (children.Length * sizeof(Child) + 15) & ~15;
            int size = headSize + childBytes;
            for (int i = 0; i < children.Length; i++)
                size += (children[i].Collider.Value.MemorySize + 15) & ~15;

            var blob = PhysicsBlobReference<Collider>.Allocate(size);
            var c = (CompoundCollider*)blob.GetUnsafePtr();
            var filter = CollisionFilter.Zero;
            int offset = headSize + childBytes;
            var childPtr = (Child*)((byte*)c + headSize);
            for (int i = 0; i < children.Length; i++)
            {
                var src = (Collider*)children[i].Collider.GetUnsafePtr();
                var dst = (byte*)c + offset;
                System.Buffer.MemoryCopy(src, dst, src->MemorySize, src->MemorySize);
                childPtr[i] = new Child { CompoundFromChild = children[i].CompoundFromChild, m_ColliderOffset = dst - (byte*)(childPtr + i) };
                offset += (src->MemorySize + 15) & ~15;
                filter.BelongsTo |= src->Filter.BelongsTo;
                filter.CollidesWith |= src->Filter.CollidesWith;
            }
            // Only the child copies, their placements and the merged filter are stored here; Unity
            // Physics also builds a bounding volume hierarchy over the children and mass
            // properties for the compound, and neither exists in this blob.
            c->m_Header = new ColliderHeader { Type = ColliderType.Compound, MemorySize = size, Filter = filter, Material = Material.Default };
            c->m_NumChildren = children.Length;
            c->m_ChildrenOffset = headSize;
            return blob;
        }
    }
}
