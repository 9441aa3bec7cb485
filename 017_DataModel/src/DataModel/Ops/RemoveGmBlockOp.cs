/*
 * Immutable op value that carries one NGuid, Id, and nothing more.
 */
using Bounce.Unmanaged;

namespace DataModel
{
    public readonly struct RemoveGmBlockOp
    {
        public readonly NGuid Id;

        public RemoveGmBlockOp(NGuid id)
        {
            Id = id;
        }
    }
}
