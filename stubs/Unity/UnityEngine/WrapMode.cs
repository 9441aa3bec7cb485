// Stand-in for UnityEngine.WrapMode (engine): plain enum of how a curve or clip continues past its ends.
namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8,
    }
}
