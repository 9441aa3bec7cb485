using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;

namespace TaleSpire.GameMaster.Blocks
{
    /// <summary>
    /// Implemented by game-master blocks that offer a context menu in the world.
    /// </summary>
    public interface IGMInteractMenu
    {
        /// <summary>
        /// The position to show the context menu in world space
        /// </summary>
        float3 WorldPosition { get; }
        
        /// <summary>
        /// Callback to add new entries to the provided context menu.
        /// </summary>
        /// <param name="map">The menu to be configured.</param>
        void OnOpenMenu(MapMenu map);
        
        /// <summary>
        /// Callback for when the block is being removed from the board.
        /// </summary>
        void OnDelete();
    }
}
