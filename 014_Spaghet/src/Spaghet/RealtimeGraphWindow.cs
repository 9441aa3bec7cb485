/*
 * Hosts a RealtimeGraph in an editor window with the realtime view and a toolbar. Each
 * initialization builds a fresh processor for ProcessGraph to run, and Save serializes the graph
 * to JSON and hands it to the script held in the graph's Context.
 */
using System;
using UnityEditor;
using UnityEditor.Experimental.GraphView;
using UnityEngine;
using GraphProcessor;

namespace Spaghet
{
    public class RealtimeGraphWindow : BaseGraphWindow
    {
        private RealtimeGraphProcessor _processor;

        /// <summary>
        /// Shows the graph in the realtime view with its toolbar, and makes the processor that
        /// ProcessGraph runs over it.
        /// </summary>
        protected override void InitializeWindow(BaseGraph graph)
        {
            // The view and toolbar are built once per window; loading another graph later reuses
            // them.
            if (graphView == null)
            {
                graphView = new RealtimeGraphView(this);
                graphView.Add(new RealtimeToolbarView(this, graphView));
                rootView.Add(graphView);
            }
            // A new processor is made for each graph loaded, so ProcessGraph works on the latest
            // graph and fails with _processor null until a graph is loaded.
            _processor = new RealtimeGraphProcessor((RealtimeGraph) graph);
        }
        
        public void ProcessGraph()
        {
            _processor.Run();
        }

        public void Save()
        {
            var graph0 = (RealtimeGraph) this.graph;
            var savedContext = graph0.Context;
            
            // The whole graph is serialized, and the JSON is passed together with the context to
            // that context's script.
            savedContext.Script.Save(GraphProcessor.JsonSerializer.Serialize(graph).jsonDatas, savedContext);

            Debug.Log("saved");
        }

        public static void OpenTmpGraphWindow(RealtimeGraph graph)
        {
            // CreateWindow always opens a new window, unlike GetWindow, so each script gets its
            // own editor.
            var tmp = EditorWindow.CreateWindow<RealtimeGraphWindow>(Array.Empty<Type>());
            tmp.InitializeGraph(graph);
            tmp.Show();
        }
    }
}
