// Stand-in for UnityEngine.Animator (engine animation): plain, it animates nothing; StringToHash gives a stable hash of a name.
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetTrigger(string name) { }

        public void SetBool(int id, bool value) { }

        /// <summary>
        /// FNV-1a over the UTF-16 code units: the same name always gives the same id.
        /// </summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                for (int i = 0; i < name.Length; i++)
                {
                    hash ^= name[i];
                    hash *= 16777619;
                }

                return (int)hash;
            }
        }
    }
}
