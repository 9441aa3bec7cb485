/*
 * Records which parts of a square region have been uncovered, using a quadtree whose nodes split
 * into four quadrants on demand. Each node keeps a 4-bit mask with one bit per child quadrant; a
 * mask of 0x0F means the whole node is uncovered, and its children are then dropped. MarkUncovered
 * splits nodes down to a depth derived from maxSubdivisions and sets bits on the way back up,
 * while the point and bounds queries walk down only as far as needed. Serialize and Deserialize
 * store center, size and subdivision count, then every node as one byte in pre-order, with 0x10
 * flagging that four child records follow.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using Bounce.Unmanaged;

public class Memory
{
    public readonly Vector2 Center;
    public readonly float Size;
    /// <summary>
    /// Kept 0.01 inside the region on each side, so a clamped point always passes Contains, whose
    /// max edges are exclusive.
    /// </summary>
    protected readonly Vector2 _boundMin;
    protected readonly Vector2 _boundMax;

    private readonly float _maxSubdivisions;
    /// <summary>
    /// Depth limit for splitting: ceil(log2(maxSubdivisions)). Example: 8 gives 3 and 10 gives
    /// ceil(3.32) = 4; 1 gives 0, so the root becomes fully uncovered by any overlapping rectangle.
    /// </summary>
    private readonly byte _maxDepth;
    private Node _rootNode;

    public void Serialize(BinaryWriter bw)
    {
        bw.Write(Center);
        bw.Write(Size);
        bw.Write(Convert.ToByte(_maxSubdivisions));
        _rootNode.Serialize(bw);
    }
    /// <summary>
    /// Root bounds are rebuilt from center and size rather than read, so they match what the
    /// constructor would compute.
    /// </summary>
    public static Memory Deserialize(BinaryReader br)
    {
        var center = br.ReadVector2();
        var size = br.ReadSingle();
        var maxSubdivisions = br.ReadByte();
        var halfSize = size / 2.0f;
        var root = Node.Deserialize(br, 0, center.x - halfSize, center.y - halfSize, center.x + halfSize, center.y + halfSize);
        return new Memory(center, size, maxSubdivisions, root);
    }
    protected Memory(Vector2 center, float size, byte maxSubdivisions, Node root)
    {
        Center = center;
        Size = size;
        var halfSize = size / 2.0f;
        var halfCellOffset = new Vector2(halfSize - 0.01f, halfSize - 0.01f);
        _boundMin = center - halfCellOffset;
        _boundMax = center + halfCellOffset;
        _maxSubdivisions = maxSubdivisions;
        _maxDepth = Convert.ToByte(Mathf.CeilToInt(Mathf.Log(maxSubdivisions, 2)));
        _rootNode = root;
    }
    public Memory(Vector2 center, float size, byte maxSubdivisions)
    {
        Center = center;
        Size = size;
        var halfSize = size / 2.0f;
        var halfCellOffset = new Vector2(halfSize - 0.01f, halfSize - 0.01f);
        _boundMin = center - halfCellOffset;
        _boundMax = center + halfCellOffset;
        _maxSubdivisions = maxSubdivisions;
        _maxDepth = Convert.ToByte(Mathf.CeilToInt(Mathf.Log(maxSubdivisions, 2)));
        _rootNode = new Node(0, center.x - halfSize, center.y - halfSize, center.x + halfSize, center.y + halfSize);
    }
    public void MarkUncovered(float minX, float minY, float maxX, float maxY)
    {
        if (Intersects(minX, minY, maxX, maxY))
            _rootNode.MarkUncovered(_maxDepth, minX, minY, maxX, maxY);
    }
    /// <summary>
    /// Rejects a rectangle only when it lies entirely past the root; a rectangle starting exactly
    /// on the root's max edge counts as outside.
    /// </summary>
    public bool Intersects(float minX, float minY, float maxX, float maxY) => 
        !(minX >= _rootNode.MaxX || maxX < _rootNode.MinX || minY >= _rootNode.MaxY || maxY < _rootNode.MinY);

    /// <summary>
    /// Half-open test: min edges are inside and max edges are outside.
    /// </summary>
    public bool Contains(Vector2 pos) => 
        pos.x < _rootNode.MaxX && pos.x >= _rootNode.MinX && pos.y < _rootNode.MaxY && pos.y >= _rootNode.MinY;

    public bool IsUncovered(Vector2 pos)
    {
        if (!Contains(pos))
            return false;
        return _rootNode.IsUncovered(pos);
    }

    /// <summary>
    /// True if any point is uncovered; an empty array gives false.
    /// </summary>
    public bool IsUncovered(Vector2[] points, bool clampToRegion)
    {
        for (int i = 0; i < points.Length; ++i)
        {
            var q = points[i];
            if (clampToRegion)
                q = Vector2.Min(Vector2.Max(q, _boundMin), _boundMax);

            if (IsUncovered(q))
                return true;
        }
        return false;
    }
    /// <summary>
    /// Breadth-first walk: each dequeued node either reports itself fully uncovered or enqueues the
    /// children the bounds overlap. The 3D bounds are read on x and z, which map to the tree's x
    /// and y.
    /// </summary>
    public bool IntersectsUncovered(Bounds bounds)
    {
        var queue = new Queue<Node>(20);
        queue.Enqueue(_rootNode);

        while (queue.Count > 0)
        {
            if (queue.Dequeue().IntersectsUncovered(queue, bounds.min.x, bounds.min.z, bounds.max.x, bounds.max.z))
                return true;
        }
        return false;
    }
    /// <summary>
    /// Child order is 0 top-left, 1 top-right, 2 bottom-left, 3 bottom-right, and mask bits 0x1,
    /// 0x2, 0x4 and 0x8 follow that same order.
    /// </summary>
    protected class Node
    {
        public readonly float MinX;
        public readonly float MaxX;
        public readonly float MinY;
        public readonly float MaxY;
        private readonly float _centerX;
        private readonly float _centerY;
        private byte _depth;
        /// <summary>
        /// Bit set means that child quadrant is completely uncovered.
        /// </summary>
        private byte _uncoveredMask;
        /// <summary>
        /// Either null or exactly four nodes in the fixed child order.
        /// </summary>
        private Node[] _children;

        public Node(byte depth, float minX, float minY, float maxX, float maxY, byte uncoveredMask, Node[] children)
            : this(depth, minX, minY, maxX, maxY)
        {
            _uncoveredMask = uncoveredMask;
            _children = children;
        }
        public Node(byte depth, float minX, float minY, float maxX, float maxY)
        {
            _depth = depth;
            _centerX = minX + (maxX - minX) / 2.0f;
            _centerY = minY + (maxY - minY) / 2.0f;
            MinX = minX;
            MaxX = maxX;
            MinY = minY;
            MaxY = maxY;
        }
        static bool HasChildren(byte info) => 0 < (info & 0x10);
        /// <summary>
        /// Reads this node's byte and then, if flagged, its four children in child order, splitting
        /// the bounds at the center exactly as MarkUncovered does.
        /// </summary>
        public static Node Deserialize(BinaryReader br, byte depth, float minX, float minY, float maxX, float maxY)
        {
            var info = br.ReadByte();
            var uncoveredMask = (byte)(info & 0x0F);
            Node[] children = null;
            var hasChildren = HasChildren(info);
            var centerX = minX + (maxX - minX) / 2.0f;
            var centerY = minY + (maxY - minY) / 2.0f;
            if (hasChildren)
            {
                var nextDepth = (byte)(depth + 1);
                children = new Node[]
                {
                    Deserialize(br, nextDepth, minX, centerY, centerX, maxY),
                    Deserialize(br, nextDepth, centerX, centerY, maxX, maxY),
                    Deserialize(br, nextDepth, minX, minY, centerX, centerY),
                    Deserialize(br, nextDepth, centerX, minY, maxX, centerY),
                };
            }

            return new Node(depth, minX, minY, maxX, maxY, uncoveredMask, children);
        }
        /// <summary>
        /// Copies one node record and, when the children flag is set, its four child records,
        /// without building nodes.
        /// </summary>
        public static void VersionN_16(BinaryReader br, BinaryWriter bw)
        {
            var info = br.ReadByte();
            bw.Write(info);
            if (HasChildren(info))
            {
                VersionN_16(br, bw);
                VersionN_16(br, bw);
                VersionN_16(br, bw);
                VersionN_16(br, bw);
            }
        }
        public void Serialize(BinaryWriter bw)
        {
            var info = _uncoveredMask;
            // A fully uncovered node is written as a single byte even if it still holds children,
            // since its descendants add nothing.
            if (_children != null && info != 0x0f) // If we have children, and we're not completely uncovered...
            {
                info |= 0x10;
                bw.Write(info);
                for (int i = 0; i < 4; ++i)
                {
                    _children[i].Serialize(bw);
                }
            }
            else bw.Write(info);
        }
        /// <summary>
        /// Drops the children but leaves the mask as it is.
        /// </summary>
        public void Clear()
        {
            _children = null;
        }
        public bool IsUncovered(Vector2 pos)
        {
            if (_uncoveredMask == 0x0f) // If we're completely uncovered...
                return true;
            if (_children == null) // If we have no children...
                return false;

            // x above center picks a right child and y below center a bottom child; points exactly
            // on the center lines go left or top. Example: (centerX + 1, centerY - 1) gives 1 + 2
            // = 3, the bottom-right child.
            var childIndex = (pos.x > _centerX ? 1 : 0) + ((pos.y < _centerY) ? 2 : 0);
            return _children[childIndex].IsUncovered(pos);
        }
        public bool IntersectsUncovered(Queue<Node> queue, float minX, float minY, float maxX, float maxY)
        {
            if (_uncoveredMask == 0x0f) // If we're completely uncovered...
                return true;
            if (_children == null) // If we have no children...
                return false;

            // Strict comparisons, so a query edge lying exactly on a center line does not reach
            // the quadrants on the other side.
            if (minX < _centerX)  // query.minX <= max
            {
                if (maxY > _centerY)
                    queue.Enqueue(_children[0]);
                if (minY < _centerY)
                    queue.Enqueue(_children[2]);
            }
            if (maxX > _centerX)
            {
                if (maxY > _centerY)
                    queue.Enqueue(_children[1]);
                if (minY < _centerY)
                    queue.Enqueue(_children[3]);
            }
            // Returning false here only means this node alone did not settle it; the caller keeps
            // draining the queue.
            return false;
        }
        /// <summary>
        /// Returns true only when this call made the node fully uncovered, which lets the parent
        /// set that child's bit. Example: root 0..8 square, maxDepth 1, rectangle (0,0)-(3,3):
        /// children are created, only child 2 (0..4, 0..4) is reached, it sits at max depth so it
        /// turns full, the root mask becomes 0x4 and the root returns false.
        /// </summary>
        public bool MarkUncovered(byte maxDepth, float minX, float minY, float maxX, float maxY)
        {
            // Nothing can change here, so the parent gets no new bit.
            if (_uncoveredMask == 0x0f) // If we're completely uncovered...
                return false;
            // At the depth limit any overlap counts as full coverage, so partial marks are rounded
            // up to whole cells.
            if (_depth == maxDepth || (minX <= MinX && maxX >= MaxX && minY <= MinY && maxY >= MaxY)) // If we're at the max depth, we just need to mark it uncovered and clear any children we had.
            {
                _uncoveredMask = 0x0f;
                _children = null;
                return true;
            }
            // Children are created only when a partial mark first reaches this node.
            if (_children == null) // If we have no children, we need to create them...
            {
                var depth = (byte)(_depth + 1);
                _children = new Node[]
                {
                    new Node(depth, MinX, _centerY, _centerX, MaxY),
                    new Node(depth, _centerX, _centerY, MaxX, MaxY),
                    new Node(depth, MinX, MinY, _centerX, _centerY),
                    new Node(depth, _centerX, MinY, MaxX, _centerY),
                };
            }
            if (minX < _centerX)  // query.minX <= max
            {
                if (maxY > _centerY && _children[0].MarkUncovered(maxDepth, minX, minY, maxX, maxY))
                    _uncoveredMask |= 0x1; // 0b0001;
                if (minY < _centerY && _children[2].MarkUncovered(maxDepth, minX, minY, maxX, maxY))
                    _uncoveredMask |= 0x4; // 0b0100;
            }
            if (maxX > _centerX)
            {
                if (maxY > _centerY && _children[1].MarkUncovered(maxDepth, minX, minY, maxX, maxY))
                    _uncoveredMask |= 0x2; // 0b0010;
                if (minY < _centerY && _children[3].MarkUncovered(maxDepth, minX, minY, maxX, maxY))
                    _uncoveredMask |= 0x8; // 0b1000;
            }
            // Once all four bits are set the children are redundant and are released.
            var newHasCompleteCoverage = _uncoveredMask == 0x0f;
            if (newHasCompleteCoverage) // If all of this node's children had complete coverage...
                _children = null;
            return newHasCompleteCoverage;
        }
    }
}
