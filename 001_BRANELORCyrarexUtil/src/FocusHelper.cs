using System.Windows.Controls;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// Gives keyboard focus to a tree item that has just been selected by the mouse.
    /// </summary>
    public static class FocusHelper
    {
        /// <summary>
        /// Returns false when the item is null or cannot take the focus.
        /// </summary>
        public static bool TryFocus(TreeViewItem item)
        {
            return item != null && item.Focus();
        }
    }
}
