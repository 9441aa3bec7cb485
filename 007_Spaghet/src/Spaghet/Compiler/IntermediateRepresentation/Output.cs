/*
 * Turns computed values into effect ops and ends the program. The node reports Void and reserves
 * no slot of its own; it only sets up and converts its inputs. Compilation emits the code for all
 * inputs first. It then walks Inputs by position and pairs entry i with OutputBehaviours[i] to
 * choose an effect op, which gets a resource index and the input's address. Last, it writes a
 * single End op.
 */
using Spaghet.Compiler.Ops;
using Bounce.ManagedCollections;
using System;
using System.Collections.Generic;

namespace Spaghet.Compiler.IntermediateRepresentation
{
    /// <summary>Creates an Output node.</summary>
    public class Output : IR
    {
        public List<Tuple<IR, int>> Inputs;
        /// <summary>
        /// Matched to Inputs by index, so it needs at least as many entries as Inputs; a shorter
        /// list makes OutputBehaviours[i] throw during compilation.
        /// </summary>
        public List<ScriptOutput> OutputBehaviours;

        public override SpaghetType Type => SpaghetType.Void;
        
        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            // No address is added, because the node produces no value of its own.
            Inputs.Map(x => x.Item1.SetupStorage(stackAllocator));
        }

        protected override void ConvertAddressesImpl((uint stack, uint global) offsets, HashSet<IR> visited)
        {
            for (int i = 0, c = Inputs.Count; i < c; i++)
            {
                IR v = Inputs[i].Item1;
                v.ConvertAddresses(offsets, visited);
            }
            
            ConvertAddresses(offsets, visited);
        }

        protected override void CompileImpl(CodeWriter output)
        {
            // All inputs are compiled before any effect op is written, so every value the effect
            // ops read is computed earlier in the output.
            Inputs.Map(x => x.Item1.Compile(output));

            for (int i = 0, c = Inputs.Count; i < c; i++)
            {
                (IR v, int idx) = (Inputs[i].Item1, Inputs[i].Item2);
                ScriptOutput o = OutputBehaviours[i];
                switch (o.Kind)
                {
                    case ScriptOutput.OutputKind.Animation:
                        {
                            Address addr = v.Destinations[idx];
                            // The resource index is narrowed to a short for the op; a value
                            // outside -32768..32767, such as 40000, makes Convert.ToInt16 throw
                            // OverflowException.
                            short rscIdx = Convert.ToInt16(o.PrimaryResourceIndex);
                            output.Write(DriveAnimationClip.Op(rscIdx, addr));
                        }
                        break;
                    case ScriptOutput.OutputKind.SetMesh:
                        {
                            Address addr = v.Destinations[idx];
                            short rscIdx = Convert.ToInt16(o.PrimaryResourceIndex);
                            output.Write(SetMesh.Op(rscIdx, addr));
                        }
                        break;
                    case ScriptOutput.OutputKind.SetRotation:
                        {
                            Address addr = v.Destinations[idx];
                            short rscIdx = Convert.ToInt16(o.PrimaryResourceIndex);
                            output.Write(SetRotation.Op(rscIdx, addr));
                        }
                        break;
                    case ScriptOutput.OutputKind.SetPosition:
                        {
                            Address addr = v.Destinations[idx];
                            short rscIdx = Convert.ToInt16(o.PrimaryResourceIndex);
                            output.Write(SetPosition.Op(rscIdx, addr));
                        }
                        break;
                    case ScriptOutput.OutputKind.SetLightIntensity:
                        {
                            Address addr = v.Destinations[idx];
                            short rscIdx = Convert.ToInt16(o.PrimaryResourceIndex);
                            output.Write(SetLightIntensity.Op(rscIdx, addr));
                        }
                        break;
                    default:
                        // A kind not handled by the cases above stops compilation with an
                        // exception instead of silently emitting nothing for that input.
                        throw new SystemException("Unknown OutputKind reached IR. Should have been caught earlier.");
                }
            }

            // End is written once, after the effect ops of every input.
            output.Write(End.Op);
        }
    }
}
