using BSR;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Bounce.Singletons {
    /// <summary>
    /// Lifecycle hooks for a singleton. SetInstance pairs with ClearInstance, and Init pairs with
    /// DeInit.
    /// </summary>
    public interface ISimpleSingletonBehaviour {
        void SetInstance();
        void Init();
        void DeInit();
        void Setup();
        void ClearInstance();
    }
}
