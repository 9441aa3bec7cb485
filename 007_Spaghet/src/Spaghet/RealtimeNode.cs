/*
 * Base class for the graph nodes that compile to an AST. Callers run a compile in phases.
 * UpdateAndFetchOutputType fills LastOutputType and the list of bad input ports, and
 * AnnounceErrors turns them into editor messages. ConstructAstNodeFirstPass then builds each
 * node's AST node, and ConstructAstNodeSecondPass links each one to its consumers. Subclasses read
 * the upstream LastOutputType and LastAstNode, so upstream nodes must pass each phase first, and
 * all first passes must finish before any second pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Bounce;
using GraphProcessor;
using Spaghet.Compiler;
using Spaghet.Compiler.AST;

namespace Spaghet
{
    public abstract class RealtimeNode : BaseNode
    {
        protected abstract bool AllowsNullInputs { get; }

        /// <summary>
        /// Input port indices that caused a type error. CalcOutputType fills it and AnnounceErrors
        /// reads it; UpdateAndFetchOutputType empties it first.
        /// </summary>
        protected readonly List<int> _inputsWithErrors = new List<int>();
        
        protected abstract AstNode<RealtimeNode> CreateAstNode();

        protected abstract void SetAstNodeOutputs();

        protected abstract SpaghetType CalcOutputType();

        public AstNode<RealtimeNode> LastAstNode { get; private set; }

        public SpaghetType LastOutputType { get; private set; }

        protected T GetAstNode<T>() where T : AstNode<RealtimeNode>
        {
            // A plain cast, so asking for a type other than the one CreateAstNode built throws
            // InvalidCastException.
            return (T) LastAstNode;
        }

        public void ConstructAstNodeFirstPass()
        {
            LastAstNode = CreateAstNode();
        }

        public void ConstructAstNodeSecondPass()
        {
            SetAstNodeOutputs();
        }

        public SpaghetType UpdateAndFetchOutputType()
        {
            _inputsWithErrors.Clear();
            LastOutputType = CalcOutputType();
            return LastOutputType;
        }

        public bool AnnounceErrors(bool reportLoop)
        {
            ClearMessages();
            // A computeOrder of -1 with reportLoop set reports only the loop and returns, skipping
            // every other check.
            if (computeOrder == -1 && reportLoop)
            {
                AddMessage("Loop found in graph", NodeMessageType.Error);
                return true;
            }

            var hasErrors = false;

            var hasBrokenInput = false;
            foreach (var inputPort in inputPorts)
            {
                var inputNode = GetNodeFromInputPort(inputPort);

                // After the first missing input the rest are skipped, so the warning appears once
                // however many ports are empty.
                if (hasBrokenInput) continue;
                if (AllowsNullInputs || inputNode != null) continue;
                hasErrors = true;
                AddMessage("Missing required inputs", NodeMessageType.Warning);
                hasBrokenInput = true;
            }

            if (_inputsWithErrors.Count > 0)
            {
                var sb = new StringBuilder(100);
                // Flagged ports with no connected node are left out of the text, since there is no
                // type to name.
                foreach (var x in _inputsWithErrors)
                {
                    var node = GetNodeFromInputPort(x);
                    if (node == null) continue;
                    var title = inputPorts[x].portData.displayName;
                    sb.AppendLine($"Invalid type {node.LastOutputType} for '{title}'");
                }

                hasErrors = true;
                AddMessage(sb.ToString(), NodeMessageType.Error);
            }
            else if (!hasBrokenInput && LastOutputType == SpaghetType.Unknown)
            {
                // The generic error is used only when no port-specific error or missing input
                // already explains the Unknown type.
                hasErrors = true;
                AddMessage("Cannot find valid output type for node", NodeMessageType.Error);
            }

            return hasErrors;
        }

        protected SpaghetType GetCommonKindFromInputs()
        {
            // The fold starts at Int and combines each connected input's type through
            // TypeHelpers.CommonType. An unconnected port returns Unknown at once when null inputs
            // are not allowed, and is ignored otherwise.
            var idx = 0;
            var type = SpaghetType.Int;
            foreach (var inputPort in inputPorts)
            {
                var inputNode = GetNodeFromInputPort(inputPort);
                if (inputNode == null)
                {
                    if (!AllowsNullInputs) return SpaghetType.Unknown;
                }
                else
                {
                    // idx counts every port, so the flagged index matches inputPorts even past
                    // skipped ports. The Unknown type still enters the fold.
                    if (inputNode.LastOutputType == SpaghetType.Unknown)
                        _inputsWithErrors.Add(idx);
                    type = TypeHelpers.CommonType(type, inputNode.LastOutputType);
                }

                idx++;
            }

            return type;
        }

        protected Tuple<AstNode<RealtimeNode>, int> GetSrcFromInputPort(int inputPortIndex)
        {
            return GetSrcFromInputPort(inputPorts[inputPortIndex]);
        }

        protected static Tuple<AstNode<RealtimeNode>, int> GetSrcFromInputPort(NodePort inputPort)
        {
            // Only the first edge is read. The result pairs the source node's AST node with the
            // Index of the RVal in the source's output field, which selects the source's output
            // slot.
            var edges = inputPort.GetEdges();
            if (edges.Count == 0 || edges[0].outputNode == null) return null;
            var nodeParent = (RealtimeNode) edges[0].outputNode;
            var srcNode = nodeParent.LastAstNode;
            // The source's first pass must already have run, or its LastAstNode would be null
            // here.
            BDebug.Assert(srcNode != null);
            var srcPort = edges[0].outputPort;
            // Null when the source's output field does not hold an RVal.
            if (!(srcPort.fieldInfo.GetValue(srcPort.fieldOwner) is RVal v)) return null;
            return Tuple.Create(srcNode, v.Index);
        }

        protected RealtimeNode GetNodeFromInputPort(int inputPortIndex)
        {
            return GetNodeFromInputPort(inputPorts[inputPortIndex]);
        }

        protected static RealtimeNode GetNodeFromInputPort(NodePort inputPort)
        {
            var edges = inputPort.GetEdges();
            // Null for an unconnected port or an edge with no output node; otherwise the source of
            // the first edge.
            return edges.Count == 0 || edges[0].outputNode == null ? null : (RealtimeNode) edges[0].outputNode;
        }

        protected List<AstNode<RealtimeNode>> GetOutputAstNodes(int outputPortIndex)
        {
            return GetOutputAstNodes(outputPorts[outputPortIndex]);
        }

        protected static List<AstNode<RealtimeNode>> GetOutputAstNodes(NodePort outputPort)
        {
            // Reads each consumer's LastAstNode, so every consumer must have finished its first
            // pass; this is why outputs are linked in a separate second pass.
            var edges = outputPort.GetEdges();
            var astNodes = new List<AstNode<RealtimeNode>>(edges.Count);
            foreach (var edge in edges)
                astNodes.Add(((RealtimeNode) edge.inputNode).LastAstNode);
            return astNodes;
        }

        protected static void PushVal(List<SerializableEdge> connectedEdges, int val)
        {
            // Stores val in the pass-through buffer of every connected edge.
            var edgeCount = connectedEdges.Count;
            for (var i = 0; i < edgeCount; i++)
                connectedEdges[i].passThroughBuffer = val;
        }
    }
}
