/*
 * Draws an IMGUI curve editor inside the CurveNode's controls and writes each edited curve
 * straight back to the node.
 */
using GraphProcessor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using GraphView = UnityEditor.Experimental.GraphView;

namespace Spaghet
{
	[NodeCustomEditor(typeof(CurveNode))]
	public class CurveNodeView : RealtimeNodeView
	{
		private CurveNode _node => (CurveNode) nodeTarget;
		private IMGUIContainer _imguiContainer;

		public override void Enable()
		{
			// The container calls OnGuiUpdate on every IMGUI repaint and event, so the curve field
			// is redrawn live.
			_imguiContainer = new IMGUIContainer(OnGuiUpdate);
			controlsContainer.Add(_imguiContainer);
		}

		private void OnGuiUpdate()
		{
			using (ImguiUtils.Vertical(UnityEditor.EditorStyles.objectFieldThumb, GUILayout.Width(300)))
			{
				// A null curve is shown as an empty one, and assigning the field's result back
				// means the node holds a curve after the first draw.
				var curveToShow = _node.Curve ?? new AnimationCurve();
				_node.Curve = UnityEditor.EditorGUILayout.CurveField(curveToShow);
			}
		}
	}
}
