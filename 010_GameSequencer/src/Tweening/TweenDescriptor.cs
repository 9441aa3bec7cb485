using UnityEngine;

namespace Tweening
{
    /// <summary>
    /// Serializable data class that holds all the
    /// parameters for a tween.
    /// </summary>
    [System.Serializable]
    public class TweenDescriptor
    {
        //The type of target object whose fields are to be tweened.
        public System.Type ObjectType;

        //The starting position of the tween
        public object fromValue;

        //The end position of the tween
        public object toValue;

        //The type of easing applied to the linear motion
        public Tween.EaseType easeType;

        //Whether this tween will decide its time base on speed
        public bool baseOnSpeed = false;

        //The speed used when the tween is based on speed.
        //This speed is in meters/second
        public float speed = 0;

        //The time of the tween
        public float time = 0;

        //Delay in seconds before the tween will start
        public float delay = 0;

        //Whether the tween will play backwards and forwards
        public bool yoyo = false;

        /// <summary>
        /// Unlike the other numeric settings, loops has no initializer, so a new descriptor starts
        /// with a loop count of 0.
        /// </summary>
        public int loops;

        //Delegate OnUpdate event.
        public TweenDelegate updateMethod;

        //Delegate OnComplete event.
        public TweenDelegate completeMethod;
    }
}
