// Stand-in for DevComponents.DotNetBar ButtonX and the Office 2007 colour tables of
// DevComponents.DotNetBar.Rendering (commercial control library, not served by any registry): a
// Button that, when the global renderer holds a button colour table named by CustomColorName,
// draws itself in that table's colours for its state (default, mouse over, pressed).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DevComponents.DotNetBar.Rendering;

namespace DevComponents.DotNetBar.Rendering
{
    /// <summary>
    /// Button colour tables are looked up by name in the global Office 2007 renderer. ButtonX
    /// paints itself from the table named by CustomColorName, using its pressed, mouse-over or
    /// default state, drawn as a two-part vertical gradient with a one-pixel border and centred
    /// text beside the image. It falls back to plain Button painting when no table matches. In
    /// DotNetBar, ColorTable picks a predefined colour scheme and FadeEffect fades state changes;
    /// this stub stores both without using them.
    /// </summary>
    public class LinearGradientColorTable
    {
        public Color Start, End;
    }

    public class Office2007ButtonItemStateColorTable
    {
        public LinearGradientColorTable OuterBorder = new LinearGradientColorTable();
        public LinearGradientColorTable TopBackground = new LinearGradientColorTable();
        public LinearGradientColorTable BottomBackground = new LinearGradientColorTable();
        public LinearGradientColorTable BottomBackgroundHighlight = new LinearGradientColorTable();
        public Color Text;
    }

    public class Office2007ButtonItemColorTable
    {
        public string Name = "";
        public Office2007ButtonItemStateColorTable Default, MouseOver, Pressed;
    }

    public class Office2007ButtonItemColorTableCollection
    {
        private List<Office2007ButtonItemColorTable> mTables = new List<Office2007ButtonItemColorTable>();

        public void Add(Office2007ButtonItemColorTable table) { mTables.Add(table); }
        public bool Contains(string name) { return this[name] != null; }
        public Office2007ButtonItemColorTable this[string name] { get { return mTables.Find(t => t.Name == name); } }
    }

    public class Office2007ColorTable
    {
        public Office2007ButtonItemColorTableCollection ButtonItemColors = new Office2007ButtonItemColorTableCollection();
    }

    public class BaseRenderer { }

    public class Office2007Renderer : BaseRenderer
    {
        public Office2007ColorTable ColorTable = new Office2007ColorTable();
    }

    public static class GlobalManager
    {
        private static BaseRenderer mRenderer = new Office2007Renderer();
        public static BaseRenderer Renderer { get { return mRenderer; } }
    }
}

namespace DevComponents.DotNetBar
{
    public class ButtonX : Button
    {
        private eImagePosition mImagePosition;
        private bool mHot;
        private bool mPressed;

        public ButtonX()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        public eButtonColor ColorTable { get; set; }
        public string CustomColorName { get; set; }
        public bool FadeEffect { get; set; }

        public eImagePosition ImagePosition
        {
            get { return mImagePosition; }
            set
            {
                mImagePosition = value;
                ImageAlign = value == eImagePosition.Right ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft;
                TextImageRelation = value == eImagePosition.Right ? TextImageRelation.TextBeforeImage : TextImageRelation.ImageBeforeText;
            }
        }

        protected override void OnMouseEnter(EventArgs e) { mHot = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { mHot = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnMouseDown(MouseEventArgs e) { mPressed = true; Invalidate(); base.OnMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e) { mPressed = false; Invalidate(); base.OnMouseUp(e); }

        private static void Fill(Graphics g, Rectangle r, LinearGradientColorTable c)
        {
            if (r.Width > 0 && r.Height > 0 && !c.Start.IsEmpty)
            {
                using (LinearGradientBrush b = new LinearGradientBrush(r, c.Start, c.End.IsEmpty ? c.Start : c.End, 90))
                {
                    g.FillRectangle(b, r);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Office2007Renderer renderer = GlobalManager.Renderer as Office2007Renderer;
            Office2007ButtonItemColorTable table = renderer == null || CustomColorName == null ? null : renderer.ColorTable.ButtonItemColors[CustomColorName];
            Office2007ButtonItemStateColorTable s = table == null ? null : (mPressed ? table.Pressed : mHot ? table.MouseOver : null) ?? table.Default;
            if (s == null)
            {
                base.OnPaint(e);
                return;
            }
            Rectangle r = ClientRectangle;
            int half = r.Height / 2;
            Fill(e.Graphics, new Rectangle(r.X, r.Y, r.Width, half), s.TopBackground);
            Fill(e.Graphics, new Rectangle(r.X, r.Y + half, r.Width, r.Height - half), s.BottomBackground);
            if (!s.OuterBorder.Start.IsEmpty && s.OuterBorder.Start.A > 0)
            {
                using (Pen p = new Pen(s.OuterBorder.Start))
                {
                    e.Graphics.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
                }
            }
            Rectangle text = Rectangle.Inflate(r, -4, 0);
            if (Image != null)
            {
                int x = mImagePosition == eImagePosition.Right ? text.Right - Image.Width : text.X;
                e.Graphics.DrawImage(Image, x, r.Y + (r.Height - Image.Height) / 2, Image.Width, Image.Height);
                text.Width -= Image.Width + 4;
                text.X += mImagePosition == eImagePosition.Right ? 0 : Image.Width + 4;
            }
            TextRenderer.DrawText(e.Graphics, Text, Font, text, s.Text.IsEmpty ? ForeColor : s.Text,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }
    }
}
