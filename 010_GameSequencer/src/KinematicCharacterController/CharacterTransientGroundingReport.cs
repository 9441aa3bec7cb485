/*
 * Snapshot of the grounding flags and inner ground normal, filled by CopyFrom, which overwrites
 * all four fields from a CharacterGroundingReport.
 */
namespace KinematicCharacterController
{
    internal struct CharacterTransientGroundingReport
    {
        public bool FoundAnyGround;
        public bool IsStableOnGround;
        public bool SnappingPrevented;
        public UnityEngine.Vector3 InnerGroundNormal;

        public void CopyFrom(CharacterGroundingReport groundingReport)
        {
            FoundAnyGround = groundingReport.FoundAnyGround;
            IsStableOnGround = groundingReport.IsStableOnGround;
            SnappingPrevented = groundingReport.SnappingPrevented;
            InnerGroundNormal = groundingReport.InnerGroundNormal;
        }
    }
}
