/*
 * An object that reports whether it can be interacted with, and that acts on a board at a picked
 * position.
 */
using Unity.Mathematics;

public interface IInteractable
{
    bool InInteractableState { get; }
    void Interact(DataModel.Board board, float3 pickPosition);
}
