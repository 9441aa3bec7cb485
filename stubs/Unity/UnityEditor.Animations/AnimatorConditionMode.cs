// Stand-in for UnityEditor.Animations.AnimatorConditionMode (editor API): plain enum; it gives the namespace that 006's bam.cs and bam3.cs import a member.
namespace UnityEditor.Animations
{
    public enum AnimatorConditionMode
    {
        If = 1,
        IfNot = 2,
        Greater = 3,
        Less = 4,
        Equals = 6,
        NotEqual = 7,
    }
}
