/*
 * Read-only op value that holds just the Selection taken from the given LinkedSelection.
 */
namespace DataModel
{
    public readonly struct DeleteAssetsInSelectionOp
    {
        public readonly Selection Selection;

        public DeleteAssetsInSelectionOp(in LinkedSelection selection)
        {
            Selection = selection.Selection;
        }
    }
}
