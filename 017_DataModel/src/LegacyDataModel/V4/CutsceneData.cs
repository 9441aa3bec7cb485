/*
 * A single cutscene camera setup (position, tilt, rotation, zoom and hide-plane height) identified
 * by a guid and stored in a cinematic block's list.
 */
using Bounce.Unmanaged;
using Unity.Mathematics;

namespace LegacyDataModel.V4
{
    public struct CutsceneData
    {
        /// <summary>
        /// Set to true only by the constructor, so a default-initialized value reports invalid.
        /// </summary>
        public readonly bool IsValid;
        public NGuid         Guid;
        public float3        Position;
        public float         TiltEuler;
        public float         RotationEuler;
        public float         Zoom;
        public float         HidePlaneHeight;

        /// <summary>
        /// Note the parameter order: tilt comes before rotation.
        /// </summary>
        public CutsceneData( NGuid guid,
                             float3 pos,
                             float tilt,
                             float rotation,
                             float zoom,
                             float hidePlaneHeight )
        {
            IsValid         = true;
            Guid            = guid;
            Position        = pos;
            RotationEuler   = rotation;
            TiltEuler       = tilt;
            Zoom            = zoom;
            HidePlaneHeight = hidePlaneHeight;
        }

    }//end struct
}//end namespace
