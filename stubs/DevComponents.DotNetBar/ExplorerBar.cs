// Stand-in for DevComponents.DotNetBar ExplorerBar, ExplorerBarGroupItem and ElementStyle
// (commercial control library, not served by any registry): a control that draws its groups top
// to bottom (title, then the items when expanded) in their styles; a click on a title expands or
// collapses the group, a click on an item raises the item's MouseDown and Click.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>
    /// Groups are laid out again on every paint, mouse move and click. Each visible group's title
    /// is stacked with 8-pixel margins, followed, when the group is expanded, by a body holding its
    /// visible items. Hit testing uses the same layout, so only titles and items respond to the
    /// mouse, never bodies. A press raises MouseDown; a press and release on the same enabled title
    /// toggles Expanded, and on the same enabled item raises Click. In DotNetBar, StockStyle,
    /// ThemeAware and GroupImages change how groups look; this stub stores them without using them,
    /// and BeginInit does nothing.
    /// </summary>
    public class ElementStyle
    {
        public Color BackColor, BackColor2, BorderColor, TextColor;
        public int BackColorGradientAngle = 90;
        public byte BackgroundImageAlpha = 255;
        public eStyleBorderType BorderLeft, BorderRight;
        public int BorderLeftWidth = 1, BorderRightWidth = 1, BorderBottomWidth;
        public Font Font;
    }

    public class ExplorerBarGroupItem : BaseItem
    {
        private bool mExpanded;
        private ElementStyle mBackStyle = new ElementStyle();
        private ElementStyle mTitleStyle = new ElementStyle();
        private ElementStyle mTitleHotStyle = new ElementStyle();

        public ElementStyle BackStyle { get { return mBackStyle; } }
        public ElementStyle TitleStyle { get { return mTitleStyle; } }
        public ElementStyle TitleHotStyle { get { return mTitleHotStyle; } }
        public bool CanCustomize { get; set; }
        public Color ExpandBorderColor { get; set; }
        public Color ExpandForeColor { get; set; }
        public Color ExpandHotBorderColor { get; set; }
        public Color ExpandHotForeColor { get; set; }
        public bool Expanded { get { return mExpanded; } set { mExpanded = value; Changed(); } }
    }

    public class ExplorerBar : Control, ISupportInitialize
    {
        private const int Margin8 = 8;
        private SubItemsCollection mGroups;
        private ElementStyle mBackStyle = new ElementStyle();
        private ColorScheme mColorScheme = new ColorScheme();
        private BaseItem mHot;
        private BaseItem mPressed;
        private Cursor mRestCursor;

        private class Cell
        {
            public Rectangle R;
            public BaseItem Item;
            public bool Body;
            public Cell(Rectangle r, BaseItem item, bool body) { R = r; Item = item; Body = body; }
        }

        public ExplorerBar()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            mGroups = new SubItemsCollection(null, this);
        }

        public ElementStyle BackStyle { get { return mBackStyle; } }
        public ColorScheme ColorScheme { get { return mColorScheme; } }
        public SubItemsCollection Groups { get { return mGroups; } }
        public ImageList GroupImages { get; set; }
        public ImageList Images { get; set; }
        public eExplorerBarStockStyle StockStyle { get; set; }
        public bool ThemeAware { get; set; }

        public void BeginInit() { }
        public void EndInit() { Invalidate(); }
        public void RecalcLayout() { Invalidate(); }

        /// <summary>Title, body and item rectangles of the visible groups, top to bottom.</summary>
        private List<Cell> Arrange()
        {
            List<Cell> cells = new List<Cell>();
            int y = Margin8;
            int w = Math.Max(0, Width - 2 * Margin8);
            foreach (BaseItem b in mGroups)
            {
                ExplorerBarGroupItem g = b as ExplorerBarGroupItem;
                if (g == null || !g.Visible)
                {
                    continue;
                }
                int h = (g.TitleStyle.Font ?? Font).Height + 10;
                cells.Add(new Cell(new Rectangle(Margin8, y, w, h), g, false));
                y += h;
                if (g.Expanded)
                {
                    Cell body = new Cell(new Rectangle(Margin8, y, w, 0), g, true);
                    cells.Add(body);
                    y += 4;
                    foreach (BaseItem i in g.SubItems)
                    {
                        ButtonItem bi = i as ButtonItem;
                        if (!i.Visible)
                        {
                            continue;
                        }
                        int ih = Math.Max(Font.Height, bi != null && bi.Image != null ? bi.Image.Height : 0) + 6;
                        cells.Add(new Cell(new Rectangle(Margin8, y, w, ih), i, false));
                        y += ih;
                    }
                    y += 4;
                    body.R.Height = y - body.R.Y;
                }
                y += Margin8;
            }
            return cells;
        }

        private static void Fill(Graphics g, Rectangle r, Color c1, Color c2, int angle)
        {
            if (r.Width > 0 && r.Height > 0 && !c1.IsEmpty)
            {
                using (LinearGradientBrush b = new LinearGradientBrush(r, c1, ColorScheme.Or(c2, c1), angle))
                {
                    g.FillRectangle(b, r);
                }
            }
        }

        private static void Border(Graphics g, ElementStyle s, Rectangle r)
        {
            if (s.BorderColor.IsEmpty)
            {
                return;
            }
            using (Pen p = new Pen(s.BorderColor))
            {
                for (int i = 0; s.BorderLeft == eStyleBorderType.Solid && i < s.BorderLeftWidth; i++)
                {
                    g.DrawLine(p, r.Left + i, r.Top, r.Left + i, r.Bottom - 1);
                }
                for (int i = 1; s.BorderRight == eStyleBorderType.Solid && i <= s.BorderRightWidth; i++)
                {
                    g.DrawLine(p, r.Right - i, r.Top, r.Right - i, r.Bottom - 1);
                }
                for (int i = 1; i <= s.BorderBottomWidth; i++)
                {
                    g.DrawLine(p, r.Left, r.Bottom - i, r.Right - 1, r.Bottom - i);
                }
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            Fill(e.Graphics, ClientRectangle, mBackStyle.BackColor, mBackStyle.BackColor2, mBackStyle.BackColorGradientAngle);
            Border(e.Graphics, mBackStyle, ClientRectangle);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            foreach (Cell c in Arrange())
            {
                ExplorerBarGroupItem group = c.Item as ExplorerBarGroupItem;
                if (c.Body)
                {
                    Fill(g, c.R, group.BackStyle.BackColor, group.BackStyle.BackColor2, group.BackStyle.BackColorGradientAngle);
                    Border(g, group.BackStyle, c.R);
                }
                else if (group != null)
                {
                    DrawTitle(g, group, c.R, c.Item == mHot);
                }
                else
                {
                    DrawItem(g, c.Item, c.R, c.Item == mHot);
                }
            }
            base.OnPaint(e);
        }

        private void DrawTitle(Graphics g, ExplorerBarGroupItem group, Rectangle r, bool hot)
        {
            ElementStyle s = group.TitleStyle;
            ElementStyle h = hot ? group.TitleHotStyle : s;
            Fill(g, r, ColorScheme.Or(h.BackColor, s.BackColor), ColorScheme.Or(h.BackColor2, s.BackColor2), 90);
            Font font = h.Font ?? s.Font ?? Font;
            Rectangle text = new Rectangle(r.X + 6, r.Y, r.Width - r.Height - 6, r.Height);
            TextRenderer.DrawText(g, group.Text, font, text, ColorScheme.Or(ColorScheme.Or(h.TextColor, s.TextColor), ForeColor),
                TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
            // The expand button: a circle with a chevron pointing up when expanded, down when not.
            int d = r.Height - 8;
            Rectangle knob = new Rectangle(r.Right - d - 4, r.Y + 4, d, d);
            using (Pen border = new Pen(ColorScheme.Or(hot ? group.ExpandHotBorderColor : group.ExpandBorderColor, SystemColors.ControlDark)))
            using (Pen fore = new Pen(ColorScheme.Or(hot ? group.ExpandHotForeColor : group.ExpandForeColor, SystemColors.ControlText), 2))
            {
                g.DrawEllipse(border, knob);
                int cx = knob.X + d / 2, cy = knob.Y + d / 2, a = d / 5;
                int dir = group.Expanded ? -1 : 1;
                g.DrawLines(fore, new Point[] { new Point(cx - a, cy - dir * a / 2), new Point(cx, cy + dir * a / 2), new Point(cx + a, cy - dir * a / 2) });
            }
        }

        private void DrawItem(Graphics g, BaseItem item, Rectangle r, bool hot)
        {
            ButtonItem bi = item as ButtonItem;
            int x = r.X + (bi != null ? bi.ImagePaddingHorizontal : 4);
            Image img = bi != null ? bi.Image : null;
            if (img != null)
            {
                int y = r.Y + (r.Height - img.Height) / 2;
                if (item.Enabled)
                {
                    g.DrawImage(img, x, y, img.Width, img.Height);
                }
                else
                {
                    ControlPaint.DrawImageDisabled(g, img, x, y, Color.Transparent);
                }
                x += img.Width + 4;
            }
            Color fore = bi != null ? (hot ? ColorScheme.Or(bi.HotForeColor, bi.ForeColor) : bi.ForeColor) : Color.Empty;
            fore = !item.Enabled ? ColorScheme.Or(mColorScheme.ItemDisabledText, SystemColors.GrayText)
                : ColorScheme.Or(fore, ColorScheme.Or(hot ? mColorScheme.ItemHotText : mColorScheme.ItemText, ForeColor));
            using (Font font = new Font(Font, hot && item.Enabled ? FontStyle.Underline : FontStyle.Regular))
            {
                TextRenderer.DrawText(g, item.Text, font, new Rectangle(x, r.Y, r.Right - x, r.Height), fore,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
            }
        }

        private BaseItem HitTest(Point p)
        {
            foreach (Cell c in Arrange())
            {
                if (!c.Body && c.R.Contains(p))
                {
                    return c.Item;
                }
            }
            return null;
        }

        private void SetHot(BaseItem hit)
        {
            if (hit == mHot)
            {
                return;
            }
            if (mHot == null)
            {
                mRestCursor = Cursor;
            }
            mHot = hit;
            Cursor = hit == null ? mRestCursor : (hit.Cursor ?? mRestCursor);
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            SetHot(HitTest(e.Location));
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            SetHot(null);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            mPressed = HitTest(e.Location);
            if (mPressed != null && mPressed.Enabled)
            {
                mPressed.RaiseMouseDown(e);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            BaseItem hit = HitTest(e.Location);
            BaseItem pressed = mPressed;
            mPressed = null;
            if (hit == null || hit != pressed || !hit.Enabled)
            {
                return;
            }
            ExplorerBarGroupItem group = hit as ExplorerBarGroupItem;
            if (group != null)
            {
                group.Expanded = !group.Expanded;
            }
            else
            {
                hit.RaiseClick();
            }
        }
    }
}
