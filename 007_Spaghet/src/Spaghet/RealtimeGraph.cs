/*
 * Graph asset type that carries a RealtimeGraphContext, with two ways to make throwaway instances.
 * SpawnTmp creates an empty graph hidden from the editor and not saved. HackyLoadTmp creates a new
 * graph, overwrites it from JSON through the editor serializer when JSON is given, sets the
 * context and then calls Deserialize.
 */
using UnityEditor;
using UnityEngine;

namespace Spaghet {
    public class RealtimeGraph : GraphProcessor.BaseGraph {

        public RealtimeGraphContext Context { get; private set; }
        
        public static RealtimeGraph SpawnTmp(RealtimeGraphContext context)
        {
            var g        = CreateInstance<RealtimeGraph>();
            // HideAndDontSave keeps the graph out of the hierarchy and out of saved scenes and
            // assets.
            g.hideFlags  = HideFlags.HideAndDontSave;
            g.Context    = context;
            return g;
        }

        public static RealtimeGraph HackyLoadTmp(RealtimeGraphContext context, string json = null) {
            RealtimeGraph g = (RealtimeGraph)CreateInstance(typeof(RealtimeGraph));
            
            // A null or blank string leaves the new graph empty, and Deserialize still runs.
            if (!string.IsNullOrWhiteSpace(json)) {
                EditorJsonUtility.FromJsonOverwrite(json, g);
            }

            g.Context = context;
            g.Deserialize();
            
            return g;
        }
    }
}
