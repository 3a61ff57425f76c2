using System;
using System.Windows.Forms;

namespace Galvilix.Utility
{
    public delegate void NotifyUserHandler(object sender, NotifyIconExOnClickBalloonArgs e);

    /// <summary>
    /// Carries the tag the clicked balloon was shown with.
    /// </summary>
    public class NotifyIconExOnClickBalloonArgs : EventArgs
    {
        public readonly Guid EventId;

        public NotifyIconExOnClickBalloonArgs(Guid eventId)
        {
            EventId = eventId;
        }
    }

    /// <summary>
    /// A tray icon whose tooltip may be longer than the 63 characters the tray takes (the tray
    /// shows the start of it) and whose balloons carry a tag that BalloonClick reports. Balloons
    /// may be shown from any thread; they are shown on the thread that created the icon.
    /// </summary>
    public class NotifyIconEx : IDisposable
    {
        /// <summary>
        /// The balloon's icon, as the tray's NIIF values; 0 shows no icon.
        /// </summary>
        public enum NotifyInfoFlags
        {
            Info = 1,
            Warning = 2,
            Error = 3
        }

        private const int MaxTipLength = 63;
        private readonly NotifyIcon mNotifyIcon = new NotifyIcon();
        private readonly Control mInvoker = new Control();
        private string mText = string.Empty;
        private Guid mBalloonTag = Guid.Empty;

        public event NotifyUserHandler BalloonClick;

        public NotifyIconEx()
        {
            IntPtr handle = mInvoker.Handle;  // balloons are marshalled to this thread
            mNotifyIcon.BalloonTipClicked += new EventHandler(mNotifyIcon_BalloonTipClicked);
        }

        public event EventHandler DoubleClick
        {
            add { mNotifyIcon.DoubleClick += value; }
            remove { mNotifyIcon.DoubleClick -= value; }
        }

        public string Text
        {
            get { return mText; }
            set
            {
                mText = (value != null) ? value : string.Empty;
                mNotifyIcon.Text = mText.Length > MaxTipLength ? mText.Substring(0, MaxTipLength) : mText;
            }
        }

        public bool Visible
        {
            set { mNotifyIcon.Visible = value; }
        }

        public ContextMenu ContextMenu
        {
            set { mNotifyIcon.ContextMenu = value; }
        }

        public System.Drawing.Icon Icon
        {
            get { return mNotifyIcon.Icon; }
            set { mNotifyIcon.Icon = value; }
        }

        /// <summary>
        /// Shows a balloon; a click on it raises BalloonClick with the given tag. A timeout of 0
        /// or less gives the tray's 10 seconds.
        /// </summary>
        public void ShowBalloon(string caption, string text, NotifyInfoFlags flags, int timeoutMs, Guid tag)
        {
            if (mInvoker.IsDisposed)
            {
                return;
            }
            if (mInvoker.InvokeRequired)
            {
                mInvoker.BeginInvoke(new MethodInvoker(delegate { ShowBalloon(caption, text, flags, timeoutMs, tag); }));
                return;
            }
            ToolTipIcon icon = ToolTipIcon.None;
            if (flags == NotifyInfoFlags.Info) icon = ToolTipIcon.Info;
            else if (flags == NotifyInfoFlags.Warning) icon = ToolTipIcon.Warning;
            else if (flags == NotifyInfoFlags.Error) icon = ToolTipIcon.Error;
            mBalloonTag = tag;
            mNotifyIcon.ShowBalloonTip(timeoutMs > 0 ? timeoutMs : 10000, (caption != null) ? caption : string.Empty,
                string.IsNullOrEmpty(text) ? " " : text, icon);
        }

        private void mNotifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            if (BalloonClick != null)
            {
                BalloonClick(this, new NotifyIconExOnClickBalloonArgs(mBalloonTag));
            }
        }

        public void Dispose()
        {
            mNotifyIcon.Visible = false;
            mNotifyIcon.Dispose();
            mInvoker.Dispose();
        }
    }
}
