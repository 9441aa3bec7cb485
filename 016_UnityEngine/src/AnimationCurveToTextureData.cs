/*
 * Asset made from the editor's Create menu that stores named lists of AnimationCurve values and an
 * export path string as plain data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Curve To texture Data")]
public class AnimationCurveToTextureData : ScriptableObject {
    [Serializable]
    public class CurveRGBA {
        public string                 name   = "";
        public List<AnimationCurve>   curves = new List<AnimationCurve>();
    }
    public List<CurveRGBA> _curves = new List<CurveRGBA>();    
    public string exportPath       = "";
}
