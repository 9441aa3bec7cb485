using BrDataFormat;
using BSR;
using Spaghet.Compiler;
using Spaghet.Runtime;

namespace Bounce.TaleSpire.AssetManagement
{
    /// <summary>
    /// A placeable's packed state machine: its bytecode, one menu per state and the hash of the
    /// bytecode. An empty script has no instructions; a run-all script is marked by its state code.
    /// </summary>
    public struct StateMachineScript
    {
        public CompileResults.Packed Compiled;
        public Array<Menu.Packed> Menus;
        public ScriptHash ScriptHash;

        public bool IgnoreAndAlwaysRunAllAssetScripts => Compiled.IsMarkedToRunAllSubAssetScripts;

        public bool HasStateMachineScript => !IgnoreAndAlwaysRunAllAssetScripts && Compiled.Instructions.Length > 0;

        public bool HasSpaghetScripts => IgnoreAndAlwaysRunAllAssetScripts || Compiled.Instructions.Length > 0;
    }
}
