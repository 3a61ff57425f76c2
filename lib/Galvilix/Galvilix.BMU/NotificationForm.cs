/*
 * Shows a borderless, topmost alert in the corner of the primary screen's work area. Each Message
 * assignment repositions the form, shows it and restarts an eight-second timer whose tick only
 * hides it. Dismiss hides the form and raises Closed. A close by the user is turned into a hide,
 * so the same instance is reused for later messages.
 */
using System;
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

        /// <summary>
        /// Hides Form.Closed; handlers of this event hear only user dismissals, not timer hides.
        /// </summary>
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
                // Placed 8 pixels in from the work area's right and bottom edges. For example, a
                // 1920x1040 area and a 300x100 form give (1612, 932).
                Location = new Point(area.Right - Width - 8, area.Bottom - Height - 8);
                Show();
                // Stop then Start restarts the countdown, so every new message gets the full eight
                // seconds.
                mHideTimer.Stop();
                mHideTimer.Start();
            }
        }

        /// <summary>
        /// Keeps Show from taking the focus from the window the user is working in.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // With no border style set, this one-pixel frame is the only edge drawn.
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.WindowFrame, ButtonBorderStyle.Solid);
        }

        private void mHideTimer_Tick(object sender, EventArgs e)
        {
            // A timeout only hides the form; Closed is not raised.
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
                // Cancelling keeps the form alive for later messages. Dismiss is posted so that it
                // runs after the closing handling returns, not inside it.
                e.Cancel = true;
                BeginInvoke(new MethodInvoker(Dismiss));
            }
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotificationForm));
            this.mCaptionLabel = new System.Windows.Forms.Label();
            this.mMessageLabel = new System.Windows.Forms.Label();
            this.mCloseButton = new System.Windows.Forms.Button();
            this.mHideTimer = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // mCaptionLabel
            // 
            this.mCaptionLabel.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            resources.ApplyResources(this.mCaptionLabel, "mCaptionLabel");
            this.mCaptionLabel.Name = "mCaptionLabel";
            // 
            // mMessageLabel
            // 
            resources.ApplyResources(this.mMessageLabel, "mMessageLabel");
            this.mMessageLabel.Name = "mMessageLabel";
            // 
            // mCloseButton
            // 
            this.mCloseButton.FlatAppearance.BorderSize = 0;
            this.mCloseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            resources.ApplyResources(this.mCloseButton, "mCloseButton");
            this.mCloseButton.Name = "mCloseButton";
            this.mCloseButton.Click += new System.EventHandler(this.mCloseButton_Click);
            // 
            // mHideTimer
            // 
            this.mHideTimer.Interval = 8000;
            this.mHideTimer.Tick += new System.EventHandler(this.mHideTimer_Tick);
            // 
            // NotificationForm
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.SystemColors.Info;
            this.Controls.Add(this.mCloseButton);
            this.Controls.Add(this.mCaptionLabel);
            this.Controls.Add(this.mMessageLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.TopMost = true;
            this.ResumeLayout(false);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer was created without a container, so it is disposed here by hand.
                mHideTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
