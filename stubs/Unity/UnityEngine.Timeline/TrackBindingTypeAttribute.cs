// Stand-in for TrackBindingTypeAttribute (Timeline package): names the object type a track binds to, plain.
using System;

namespace UnityEngine.Timeline
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public TrackBindingTypeAttribute(System.Type type)
        {
        }
    }
}
