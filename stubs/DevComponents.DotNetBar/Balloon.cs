// Stand-in for DevComponents.DotNetBar.Balloon (commercial control library, not served by any
// registry): a borderless top-most form that Show(bool) slides up from below its set Location over
// AlertAnimationDuration ms (BottomToTop) and, with AutoClose, closes AutoCloseTimeOut seconds later.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>
    /// A plain bordered top-most form that never takes the focus: in this stub Show ignores
    /// balloonFocus and ShowWithoutActivation is always true, unlike DotNetBar, where Show(true)
    /// gives the balloon the focus.
    /// </summary>
    public class Balloon : Form
    {
        private Timer mTimer = new Timer();
        private int mTargetTop;
        private int mStartTick;

        public Balloon()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            mTimer.Interval = 15;
            mTimer.Tick += new EventHandler(mTimer_Tick);
        }

        public bool AutoClose { get; set; }
        public int AutoCloseTimeOut { get; set; }
        public eAlertAnimation AlertAnimation { get; set; }
        public int AlertAnimationDuration { get; set; }

        protected override bool ShowWithoutActivation { get { return true; } }

        /// <summary>Shows the balloon at its Location, taking the focus only when asked.</summary>
        public void Show(bool balloonFocus)
        {
            mTargetTop = Top;
            if (SlideTime > 0)
            {
                Top = mTargetTop + Height;
            }
            mStartTick = Environment.TickCount;
            Show();
            mTimer.Start();
        }

        private int SlideTime
        {
            get { return AlertAnimation == eAlertAnimation.BottomToTop ? Math.Max(0, AlertAnimationDuration) : 0; }
        }

        private void mTimer_Tick(object sender, EventArgs e)
        {
            int elapsed = Environment.TickCount - mStartTick;
            if (elapsed < SlideTime)
            {
                Top = mTargetTop + Height - Height * elapsed / SlideTime;
                return;
            }
            Top = mTargetTop;
            int left = SlideTime + AutoCloseTimeOut * 1000 - elapsed;
            if (!AutoClose)
            {
                mTimer.Stop();
            }
            else if (left > 0)
            {
                mTimer.Interval = left;
            }
            else
            {
                mTimer.Stop();
                Close();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.WindowFrame, ButtonBorderStyle.Solid);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                mTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
