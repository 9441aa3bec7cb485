// Stand-in for UnityEngine.Gradient (engine core): a colour gradient, plain; kept as serialized data.
using System;

namespace UnityEngine
{
    [Serializable]
    public class Gradient
    {
    }
}
