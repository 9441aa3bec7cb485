using Unity.Collections;
using static BrSerialize;

namespace Spaghet.Legacy.Beta
{
    /// <summary>
    /// The beta board's cache of compiled scripts, stored ahead of its zones: a count, then each
    /// script's bytecode as a collection, in the order the beta states' AssetBehaviourIndex counts
    /// them. Upgrading gives every scripted placeable a new state slot from its current placeable
    /// data, so the cached scripts are read past and not kept.
    /// </summary>
    public static class ScriptCache
    {
        public static void Deserialize(Reader reader)
        {
            reader.Read(out int scriptCount);
            for (int i = 0; i < scriptCount; i++)
            {
                reader.ReadCollection(out NativeArray<byte> instructions, Allocator.Temp);
                instructions.Dispose();
            }
        }
    }
}
