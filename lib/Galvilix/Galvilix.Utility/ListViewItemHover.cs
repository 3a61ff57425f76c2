/*
 * Tracks which item and column the mouse is over and raises ItemHover only when that cell changes.
 * The event carries a flag saying whether the cell's text is wider than the cell, for example to
 * show a tooltip only for cut-off text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvilix.Utility
{
    /// <summary>
    /// A ListView that raises ItemHover when the mouse moves onto another cell, telling whether
    /// that cell's text is clipped.
    /// </summary>
    public class ListViewItemHover : ListView
    {
        public delegate void ItemHoverEventHandler(object sender, ItemHoverEventArgs e);

        public class ItemHoverEventArgs : EventArgs
        {
            public readonly int Item;
            public readonly int SubItem;
            public readonly bool ItemTextInvisible;

            public ItemHoverEventArgs(int item, int subItem, bool itemTextInvisible)
            {
                Item = item;
                SubItem = subItem;
                ItemTextInvisible = itemTextInvisible;
            }
        }

        public event ItemHoverEventHandler ItemHover;

        /// <summary>
        /// -1 means no cell. The values are kept between moves so that further moves inside one
        /// cell raise nothing.
        /// </summary>
        private int mHoverItem = -1;
        private int mHoverSubItem = -1;

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Called first so that ordinary MouseMove subscribers still run.
            base.OnMouseMove(e);
            ListViewHitTestInfo hit = HitTest(e.Location);
            if (hit.Item == null || hit.SubItem == null)
            {
                // Only the item index is reset. No real item has index -1, so the next cell
                // entered always counts as new.
                mHoverItem = -1;
                return;
            }
            int sub = hit.Item.SubItems.IndexOf(hit.SubItem);
            if (hit.Item.Index == mHoverItem && sub == mHoverSubItem)
            {
                return;
            }
            mHoverItem = hit.Item.Index;
            mHoverSubItem = sub;
            // The first cell's bounds span the row; its text has the label part only.
            Rectangle cell = sub == 0 ? hit.Item.GetBounds(ItemBoundsPortion.Label) : hit.SubItem.Bounds;
            // Compares the rendered text width with the cell width: text measuring 140 pixels in a
            // 120-pixel cell gives true.
            bool clipped = TextRenderer.MeasureText(hit.SubItem.Text, hit.SubItem.Font).Width > cell.Width;
            if (ItemHover != null)
            {
                ItemHover(this, new ItemHoverEventArgs(mHoverItem, mHoverSubItem, clipped));
            }
        }
    }
}
