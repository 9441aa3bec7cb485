// Stand-in for TrackClipTypeAttribute (Timeline package): names the clip asset type a track holds, plain.
using System;

namespace UnityEngine.Timeline
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public TrackClipTypeAttribute(System.Type clipClass)
        {
        }
    }
}
