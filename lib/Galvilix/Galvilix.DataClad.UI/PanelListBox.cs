/*
 * Keeps its panels as its own child controls, in Controls order, and tracks the selection as an
 * index into that collection. AddPanel hooks mouse-down on the panel and all its descendants to
 * SelectPanel, then LayoutPanels restacks every panel. RemovePanel restacks the panels and moves
 * the index. Painting happens in OnPaintBackground, behind the panels, so only the margins around
 * each panel show the selection fill or the outline.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvilix.DataClad.UI
{
    /// <summary>
    /// A scrolling list of panels stacked top-down, each in a slot of its height plus Border on
    /// both sides. A click on a panel (or anything on it) selects it; the selected slot is filled
    /// with SelectColor, the others get a thin outline when DrawBorder is set. FillPanel stretches
    /// the panels to the list's width.
    /// </summary>
    public class PanelListBox : ScrollableControl
    {
        public delegate void SelectionChangedEventHandler(object sender, EventArgs e);
        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// -1 means no selection. The index is a position, not a reference, so removals must keep
        /// it in step.
        /// </summary>
        protected int mSelectedPanelIndex = -1;
        protected Brush mSelectedBrush = new SolidBrush(Color.Black);
        protected Pen mBlackPen = new Pen(Color.Black);
        protected bool mDrawBorder;
        private bool mFillPanel;
        private int mBorder = 2;
        private Color mSelectColor = Color.Black;
        private BorderStyle mBorderStyle = BorderStyle.None;

        public PanelListBox()
        {
            AutoScroll = true;
            // ResizeRedraw repaints the whole client area on every resize. Selectable lets the
            // Focus call in HookClicks take keyboard focus.
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.Selectable, true);
        }

        public int Border
        {
            get { return mBorder; }
            set { mBorder = value; LayoutPanels(); }
        }

        public bool DrawBorder
        {
            get { return mDrawBorder; }
            set { mDrawBorder = value; Invalidate(); }
        }

        public bool FillPanel
        {
            get { return mFillPanel; }
            set { mFillPanel = value; LayoutPanels(); }
        }

        public Color SelectColor
        {
            get { return mSelectColor; }
            set
            {
                mSelectColor = value;
                mSelectedBrush.Dispose();
                mSelectedBrush = new SolidBrush(value);
                Invalidate();
            }
        }

        public BorderStyle BorderStyle
        {
            get { return mBorderStyle; }
            // CreateParams is read only when the window handle is created, so the handle is
            // rebuilt to apply the new border.
            set { mBorderStyle = value; RecreateHandle(); }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                if (mBorderStyle == BorderStyle.FixedSingle)
                {
                    cp.Style |= 0x00800000;     // WS_BORDER
                }
                else if (mBorderStyle == BorderStyle.Fixed3D)
                {
                    cp.ExStyle |= 0x00000200;   // WS_EX_CLIENTEDGE
                }
                return cp;
            }
        }

        /// <summary>The selected panel, or null.</summary>
        public Control GetSelectedPanel()
        {
            return mSelectedPanelIndex >= 0 && mSelectedPanelIndex < Controls.Count ? Controls[mSelectedPanelIndex] : null;
        }

        public void AddPanel(Control panel)
        {
            Controls.Add(panel);
            // The hooks are attached before layout. Only controls present on the panel at this
            // moment are hooked.
            HookClicks(panel, panel);
            LayoutPanels();
        }

        public void SelectPanel(Control panel)
        {
            int index = Controls.IndexOf(panel);
            // Selecting the current panel again, or a control not in the list, changes nothing and
            // raises no event.
            if (index < 0 || index == mSelectedPanelIndex)
            {
                return;
            }
            mSelectedPanelIndex = index;
            ScrollControlIntoView(panel);
            Invalidate();
            if (SelectionChanged != null)
            {
                SelectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Takes the panel out of the list and disposes it. The selection stays on the same
        /// panel, or moves to the one now in the removed panel's place (or the last one).
        /// </summary>
        public void RemovePanel(Control panel)
        {
            int index = Controls.IndexOf(panel);
            if (index < 0)
            {
                return;
            }
            Controls.RemoveAt(index);
            panel.Dispose();
            // Example with panels A, B, C and B selected (index 1): removing A lowers the index to
            // 0, still B. Removing B keeps index 1, now C, and raises SelectionChanged. With C
            // selected (2), removing C drops the index to 1, now B. Removing the only panel leaves
            // -1.
            bool changed = index == mSelectedPanelIndex;
            if (index < mSelectedPanelIndex || mSelectedPanelIndex >= Controls.Count)
            {
                mSelectedPanelIndex--;
            }
            LayoutPanels();
            if (changed && SelectionChanged != null)
            {
                SelectionChanged(this, EventArgs.Empty);
            }
        }

        private void HookClicks(Control c, Control panel)
        {
            // The anonymous handler captures the top panel, so a click on any nested child selects
            // that panel; Focus moves keyboard focus to the list.
            c.MouseDown += delegate { SelectPanel(panel); Focus(); };
            foreach (Control child in c.Controls)
            {
                HookClicks(child, panel);
            }
        }

        private void LayoutPanels()
        {
            // Starting from AutoScrollPosition.Y, which is zero or negative once scrolled, keeps
            // the stack aligned with the current scroll offset.
            int y = AutoScrollPosition.Y;
            foreach (Control c in Controls)
            {
                if (mFillPanel)
                {
                    c.Width = ClientSize.Width - mBorder * 2;
                }
                c.Location = new Point(mBorder, y + mBorder);
                // Each slot is the panel's height plus Border above and below. Example: with
                // Border 2 and heights 20 and 30, the panels sit at y 2 and 26 and the stack ends
                // at 58.
                y += c.Height + mBorder * 2;
            }
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Without FillPanel, the widths do not depend on the client size, so no relayout is
            // needed.
            if (mFillPanel)
            {
                LayoutPanels();
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            Control selected = GetSelectedPanel();
            foreach (Control c in Controls)
            {
                if (c == selected)
                {
                    // The fill spans the whole slot, so with Border 2 a 2-pixel band of
                    // SelectColor frames the selected panel.
                    e.Graphics.FillRectangle(mSelectedBrush, c.Left - mBorder, c.Top - mBorder, c.Width + mBorder * 2, c.Height + mBorder * 2);
                }
                else if (mDrawBorder)
                {
                    // DrawRectangle covers width+1 by height+1 pixels, so the 1-pixel outline sits
                    // just outside the panel's edges.
                    e.Graphics.DrawRectangle(mBlackPen, c.Left - 1, c.Top - 1, c.Width + 1, c.Height + 1);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the list's own brush and pen are freed here. The base class disposes the
                // panels as child controls.
                mSelectedBrush.Dispose();
                mBlackPen.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
