// Stand-in for PostProcessProfile (post-processing package): a set of effect settings, plain; no profile asset is written, so asking for an effect it lacks adds that effect with its defaults.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T GetSetting<T>() where T : PostProcessEffectSettings
        {
            foreach (PostProcessEffectSettings s in settings)
                if (s is T found)
                    return found;
            var added = CreateInstance<T>();
            settings.Add(added);
            return added;
        }
    }
}
