/*
 * Reports time as Unity's Time.time, the time at the start of the current frame.
 */
using UnityEngine;

namespace DataModel
{
    public class DefaultTimeProvider : ITimeProvider
    {
        public float Time => UnityEngine.Time.time;
    }
    
}
