using System;
using System.ComponentModel;
using System.Drawing;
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
            mVersionFormat = mVersionLabel.Text;
        }

        public string Description
        {
            set { mDescriptionLabel.Text = value; }
        }

        public string URL
        {
            set { mURL = value ?? string.Empty; }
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
            Close();
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(UpdateAlertForm));
            mTitleLabel = new Label { Name = "mTitleLabel" };
            mVersionLabel = new Label { Name = "mVersionLabel" };
            mDescriptionLabel = new Label { Name = "mDescriptionLabel" };
            mDownloadLinkLabel = new LinkLabel { Name = "mDownloadLinkLabel" };
            Controls.AddRange(new Control[] { mTitleLabel, mVersionLabel, mDescriptionLabel, mDownloadLinkLabel });
            foreach (Control c in Controls)
            {
                resources.ApplyResources(c, c.Name);
                c.Click += new EventHandler(Alert_Click);
            }
            resources.ApplyResources(this, "$this");
            mTitleLabel.Font = new Font(Font, FontStyle.Bold);
            BackColor = SystemColors.Info;
            Cursor = Cursors.Hand;
            Click += new EventHandler(Alert_Click);
        }
    }
}
