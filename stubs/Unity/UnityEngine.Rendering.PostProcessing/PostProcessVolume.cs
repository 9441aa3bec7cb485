// Stand-in for PostProcessVolume (post-processing package): a volume of effect settings, plain; keeps its profile and weight, applies nothing.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;

        [Range(0f, 1f)] public float weight = 1f;

        /// <summary>The volume's profile: the shared one (a new blank one when there is none).</summary>
        public PostProcessProfile profile
        {
            get => sharedProfile != null ? sharedProfile : sharedProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
            set => sharedProfile = value;
        }
    }
}
