using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Galvilix.Utility;

namespace Galvilix.BMU
{
    /// <summary>
    /// The desktop alert at the bottom right of the screen. Setting Message shows it (without
    /// taking the focus) for a while, then it hides itself. Closed is raised only when the user
    /// dismisses it (its close button, or closing it from the keyboard).
    /// </summary>
    public class NotificationForm : Form
    {
        private Label mCaptionLabel;
        private Label mMessageLabel;
        private Button mCloseButton;
        private Timer mHideTimer;

        public new event EventHandler Closed;

        public NotificationForm()
        {
            InitializeComponent();
            Branding.Instance.SetFont(this);
            mCaptionLabel.Text = Branding.Instance.GetName(Branding.NameType.Application);
        }

        public string Message
        {
            get { return mMessageLabel.Text; }
            set
            {
                mMessageLabel.Text = value;
                Rectangle area = Screen.PrimaryScreen.WorkingArea;
                Location = new Point(area.Right - Width - 8, area.Bottom - Height - 8);
                Show();
                mHideTimer.Stop();
                mHideTimer.Start();
            }
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.WindowFrame, ButtonBorderStyle.Solid);
        }

        private void mHideTimer_Tick(object sender, EventArgs e)
        {
            mHideTimer.Stop();
            Hide();
        }

        private void mCloseButton_Click(object sender, EventArgs e)
        {
            Dismiss();
        }

        private void Dismiss()
        {
            mHideTimer.Stop();
            Hide();
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }

        /// <summary>The user's close is reported as Closed once the closing is over; the window only hides.</summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                BeginInvoke(new MethodInvoker(Dismiss));
            }
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(NotificationForm));
            mCaptionLabel = new Label { Name = "mCaptionLabel", Font = new Font(Font, FontStyle.Bold) };
            mMessageLabel = new Label { Name = "mMessageLabel" };
            mCloseButton = new Button { Name = "mCloseButton", FlatStyle = FlatStyle.Flat };
            mCloseButton.FlatAppearance.BorderSize = 0;
            mCloseButton.Click += new EventHandler(mCloseButton_Click);
            mHideTimer = new Timer { Interval = 8000 };
            mHideTimer.Tick += new EventHandler(mHideTimer_Tick);
            Controls.AddRange(new Control[] { mCloseButton, mCaptionLabel, mMessageLabel });
            foreach (Control c in Controls)
            {
                resources.ApplyResources(c, c.Name);
            }
            resources.ApplyResources(this, "$this");
            BackColor = SystemColors.Info;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                mHideTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
