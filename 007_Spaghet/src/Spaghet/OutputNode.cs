/*
 * Sink node of the graph. It holds a serialized list of ScriptOutput entries and exposes one input
 * port per entry, labelled with the entry's input name and its own name. Type checking tests each
 * connected port against the type its entry's kind expects, and AST construction pairs every
 * connected source with the matching entry. It has no outputs, so its second construction pass
 * does nothing. ScriptOutput describes one entry: its kind, which fixes the expected input type,
 * plus serialized meshes, target and clip fields.
 */
using System;
using System.Collections.Generic;
using Bounce.Singletons;
using Bounce.Unmanaged;
using GraphProcessor;
using UnityEngine;
using Spaghet.Compiler;
using Spaghet.Compiler.AST;

namespace Spaghet
{
    [Serializable, NodeMenuItem("Output")]
    public class OutputNode : RealtimeNode
    {
        [Input]
        public IEnumerable<RVal> Inputs = null;

        [SerializeField] private List<ScriptOutput> _scriptOutputs;

        /// <summary>
        /// Creates the list on first access when it is null, so callers of this property always get
        /// a list.
        /// </summary>
        public List<ScriptOutput> ScriptOutputs =>
            _scriptOutputs ?? (_scriptOutputs = new List<ScriptOutput>());

        public override string name => "Outputs";

        /// <summary>
        /// False, so an entry whose port is left unconnected makes AnnounceErrors emit the
        /// missing-inputs warning.
        /// </summary>
        protected override bool AllowsNullInputs => false;

        protected override SpaghetType CalcOutputType()
        {
            var anyErrors = false;
            // Port i corresponds to entry i because GetPortsForInputs numbers the ports in list
            // order.
            for (var i = 0; i < _scriptOutputs.Count; i++)
            {
                var output = _scriptOutputs[i];
                var inputNode = GetNodeFromInputPort(i);
                // Unconnected ports are skipped here; the missing-input check in AnnounceErrors
                // reports them instead.
                if (inputNode == null) continue;
                if (output.CastInputType(inputNode.LastOutputType) != SpaghetType.Unknown) continue;
                _inputsWithErrors.Add(i);
                anyErrors = true;
            }

            // Without errors the node reports default(SpaghetType), the enum's zero value, since
            // it feeds no other node.
            return anyErrors ? SpaghetType.Unknown : default(SpaghetType);
        }
        
        [CustomPortBehavior("Inputs")]
        private IEnumerable<PortData> GetPortsForInputs(List<SerializableEdge> edges)
        {
            if (ScriptOutputs != null)
            {
                var len = ScriptOutputs.Count;
                for (var i = 0; i < len; i++)
                {
                    var entry = ScriptOutputs[i];
                    yield return new PortData
                    {
                        displayName = entry.InputName + " for '" + entry.Name + "'",
                        displayType = typeof(RVal),
                        identifier = $"{i}",
                        acceptMultipleEdges = false
                    };
                }
            }
        }

        [CustomPortInput("Inputs", typeof(RVal), true, allowCast = true)]
        public void GetInputs(List<SerializableEdge> inputEdges)
        {
        }

        protected override AstNode<RealtimeNode> CreateAstNode()
        {
            var astNode = new Output<RealtimeNode>();
            astNode.GraphNode = this;
            // idx advances for every port, connected or not, so each source stays paired with its
            // own port's entry even when earlier ports are empty. Ins[k] and OutputBehaviours[k]
            // therefore describe the same output.
            var idx = 0;
            foreach (var inputPort in inputPorts)
            {
                var src = GetSrcFromInputPort(inputPort);
                if (src != null)
                {
                    astNode.Ins.Add(src);
                    astNode.OutputBehaviours.Add(_scriptOutputs[idx]);
                }

                idx++;
            }

            return astNode;
        }

        protected override void SetAstNodeOutputs()
        {
        }
    }

    [Serializable]
    public class ScriptOutput
    {
        /// <summary>
        /// Both tables are indexed by (int)Kind, so their order must match OutputKind. For
        /// SetPosition, index 2 gives the name Position and the type Float3. A new kind needs an
        /// entry in each table.
        /// </summary>
        private static readonly string[] _inputNameForKinds =
            {"Time", "MeshIndex", "Position", "Rotation", "Intensity"};

        private static readonly SpaghetType[] _inputTypeForKinds =
        {
            SpaghetType.Float, // Animation
            SpaghetType.Float, // SetMesh
            SpaghetType.Float3, // SetPosition
            SpaghetType.Float3, // SetRotation
            SpaghetType.Float, // SetLightIntensity
        };
        
        public enum OutputKind
        {
            Animation, // float output
            SetMesh, // float output
            SetPosition, // float3 output
            SetRotation, // float3 output
            SetLightIntensity, // float output
        }

        [SerializeField] public OutputKind Kind;
        [SerializeField] public string Name;
        [SerializeField] public List<Mesh> Meshes = new List<Mesh>();
        [SerializeField] public string TargetId;
        [SerializeField] public string ClipName;

        /// <summary>
        /// Marked NonSerialized, so it is not saved with the graph.
        /// </summary>
        [NonSerialized] public int PrimaryResourceIndex;

        public string InputName => _inputNameForKinds[(int)Kind];

        public SpaghetType InputType => _inputTypeForKinds[(int)Kind];

        /// <summary>
        /// Returns the kind's expected type when the given type casts to it, else Unknown.
        /// OutputNode treats Unknown as a type error on that port.
        /// </summary>
        public SpaghetType CastInputType(SpaghetType type)
        {
            return type.Casts(_inputTypeForKinds[(int)Kind]) ? _inputTypeForKinds[(int)Kind] : SpaghetType.Unknown;
        }
    }
}
