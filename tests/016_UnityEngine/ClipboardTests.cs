/*
 * Checks that text pushed to the clipboard through either helper comes back unchanged from a pull,
 * and that a later push overwrites the earlier text.
 */
using Xunit;

namespace Tests016
{
    [Collection("016_UnityEngine")]
    public class ClipboardTests
    {
        [Fact]
        public void PushedTextIsPulledBack()
        {
            DirtyClipboardHelper.PushToClipboard("first");
            Assert.Equal("first", DirtyClipboardHelper.PullFromClipboard());

            // The second pull replaces the editor's old text instead of inserting into it.
            DirtyClipboardHelper.PushToClipboard("second");
            Assert.Equal("second", DirtyClipboardHelper.PullFromClipboard());
        }

        [Fact]
        public void TextUtilityCopyReachesTheSameClipboard()
        {
            // Copying through the text utility must land where the dirty clipboard helper reads.
            UITextUtility.CopyToClipboard("copied");
            Assert.Equal("copied", DirtyClipboardHelper.PullFromClipboard());
        }
    }
}
