/*
 * Custom inspector for ThumbnailCamTool that draws a direction marker in the Scene view and
 * retakes the thumbnail when the model or photo transform changes; the Inspector panel itself
 * stays empty.
 */
using UnityEngine;
using UnityEditor;

[CustomEditor(typeof(ThumbnailCamTool))]
public class ThumbnailCamToolEditor : BounceInspectorEditor<ThumbnailCamTool>
{
    Matrix4x4 _iconChangeMarker;

    void OnSceneGUI() 
    {
        var trans = InspectedObject.transform;

        if(Selection.activeTransform == trans)
        {
            Vector3 pos = trans.position;
            // The line and sphere mark one unit along -forward and are drawn only while the tool's
            // own transform is selected.
            Vector3 direction = -trans.forward;
            Handles.DrawLine(pos, pos + direction);

            Handles.SphereHandleCap(0, pos + direction, Quaternion.identity, 0.05f, Event.current.type);
        }

        Matrix4x4 lastCreatureMatrix = (InspectedObject.CreatureParent.childCount == 0) 
            ? new Matrix4x4() : InspectedObject.CreatureParent.GetChild(0).localToWorldMatrix;
        Matrix4x4 currCreatureMatrix = InspectedObject.PhotoTransform.localToWorldMatrix;

        // The product of both world matrices is compared with the last one as a change marker;
        // with no child the zero matrix makes the product zero, so no retake happens.
        Matrix4x4 changeMatrix = lastCreatureMatrix * currCreatureMatrix;

        if (_iconChangeMarker != changeMatrix)
        {
            _iconChangeMarker = changeMatrix;
            InspectedObject.Tools.UpdateAndPhotoThumbnail();
        }
    }

    public override void OnInspectorGUI() { }
}
