using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Galvilix.DataClad.UI
{
    /// <summary>
    /// A panel whose background runs from Color1 on the left to Color2 on the right, unless it
    /// has a background image.
    /// </summary>
    public class GradientPanel : Panel
    {
        private Color mColor1 = Color.White;
        private Color mColor2 = Color.White;

        public Color Color1
        {
            get { return mColor1; }
            set { mColor1 = value; Invalidate(); }
        }

        public Color Color2
        {
            get { return mColor2; }
            set { mColor2 = value; Invalidate(); }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (BackgroundImage != null || Width <= 0 || Height <= 0)
            {
                base.OnPaintBackground(e);
                return;
            }
            using (LinearGradientBrush brush = new LinearGradientBrush(ClientRectangle, mColor1, mColor2, LinearGradientMode.Horizontal))
            {
                e.Graphics.FillRectangle(brush, ClientRectangle);
            }
        }
    }
}
