// Stand-in for UnityEngine.WaitForSeconds (engine core): a coroutine resumes once the scaled game time has passed.
namespace UnityEngine
{
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        float m_ResumeTime;

        public WaitForSeconds(float seconds) => m_Seconds = seconds;

        internal override void BeginWait() => m_ResumeTime = Time.time + m_Seconds;

        internal override bool KeepWaiting => Time.time < m_ResumeTime;
    }
}
