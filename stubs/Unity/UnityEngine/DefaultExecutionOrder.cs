// Stand-in for UnityEngine.DefaultExecutionOrder (engine core): the player loop calls Start, FixedUpdate, Update and LateUpdate of scripts in ascending order.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrder : Attribute
    {
        public int order { get; }

        public DefaultExecutionOrder(int order) => this.order = order;
    }
}
