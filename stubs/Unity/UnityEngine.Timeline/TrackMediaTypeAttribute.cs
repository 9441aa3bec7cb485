// Stand-in for TrackMediaTypeAttribute (Timeline package): names the media a track plays, plain.
using System;

namespace UnityEngine.Timeline
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class TrackMediaTypeAttribute : Attribute
    {
        public TrackMediaTypeAttribute(TimelineAsset.MediaType mediaType)
        {
        }
    }
}
