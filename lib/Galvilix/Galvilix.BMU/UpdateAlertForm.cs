/*
 * Shows a clickable update notice. The caller sets Version, Description and URL after
 * construction. A click anywhere on the balloon or on any of its labels runs Alert_Click, which
 * opens the URL in the browser when one is set and then closes the alert.
 */
using System;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Galvilix.Utility;

namespace Galvilix.BMU
{
    /// <summary>
    /// The "new version available" alert: version and description of the update; a click on it
    /// opens the update's address in the browser and closes it.
    /// </summary>
    public class UpdateAlertForm : Balloon
    {
        private Label mTitleLabel;
        private Label mVersionLabel;
        private Label mDescriptionLabel;
        private LinkLabel mDownloadLinkLabel;
        private string mURL = string.Empty;
        private string mVersionFormat;

        public UpdateAlertForm()
        {
            InitializeComponent();
            Branding.Instance.SetFont(this);
            mTitleLabel.Text = String.Format(mTitleLabel.Text, Branding.Instance.GetName(Branding.NameType.Application));
            // Keeps the resource text as the format template, so each Version set formats from it
            // rather than from text already filled in.
            mVersionFormat = mVersionLabel.Text;
        }

        public string Description
        {
            set { mDescriptionLabel.Text = value; }
        }

        public string URL
        {
            // Null becomes empty, so the length check in Alert_Click can skip the browser.
            set { mURL = (value != null) ? value : string.Empty; }
        }

        public string Version
        {
            set { mVersionLabel.Text = String.Format(mVersionFormat, value); }
        }

        private void Alert_Click(object sender, EventArgs e)
        {
            if (mURL.Length > 0)
            {
                try
                {
                    InternetBrowser.LaunchBrowser(mURL);
                }
                catch (Exception ex)
                {
                    DBG.ERROR("UpdateAlertForm::Alert_Click() - " + ex.Message);
                }
            }
            // Closes even when no URL is set or the browser fails to start.
            Close();
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateAlertForm));
            this.mTitleLabel = new System.Windows.Forms.Label();
            this.mVersionLabel = new System.Windows.Forms.Label();
            this.mDescriptionLabel = new System.Windows.Forms.Label();
            this.mDownloadLinkLabel = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // mTitleLabel
            // 
            resources.ApplyResources(this.mTitleLabel, "mTitleLabel");
            this.mTitleLabel.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            this.mTitleLabel.Name = "mTitleLabel";
            this.mTitleLabel.Click += new System.EventHandler(this.Alert_Click);
            // 
            // mVersionLabel
            // 
            resources.ApplyResources(this.mVersionLabel, "mVersionLabel");
            this.mVersionLabel.Name = "mVersionLabel";
            this.mVersionLabel.Click += new System.EventHandler(this.Alert_Click);
            // 
            // mDescriptionLabel
            // 
            resources.ApplyResources(this.mDescriptionLabel, "mDescriptionLabel");
            this.mDescriptionLabel.Name = "mDescriptionLabel";
            this.mDescriptionLabel.Click += new System.EventHandler(this.Alert_Click);
            // 
            // mDownloadLinkLabel
            // 
            resources.ApplyResources(this.mDownloadLinkLabel, "mDownloadLinkLabel");
            this.mDownloadLinkLabel.Name = "mDownloadLinkLabel";
            this.mDownloadLinkLabel.Click += new System.EventHandler(this.Alert_Click);
            // 
            // UpdateAlertForm
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.SystemColors.Info;
            this.Controls.Add(this.mTitleLabel);
            this.Controls.Add(this.mVersionLabel);
            this.Controls.Add(this.mDescriptionLabel);
            this.Controls.Add(this.mDownloadLinkLabel);
            this.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Click += new System.EventHandler(this.Alert_Click);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
