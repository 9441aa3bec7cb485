/*
 * Keeps only the plain Selection from the LinkedSelection it is built from.
 */
namespace DataModel
{
    public readonly struct CopyOp
    {
        public readonly Selection Selection;

        public CopyOp(LinkedSelection selection)
        {
            Selection = selection.Selection;
        }
    }
}
