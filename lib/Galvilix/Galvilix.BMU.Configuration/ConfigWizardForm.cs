using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Galvilix.Utility;

namespace Galvilix.BMU.Configuration
{
    /// <summary>
    /// Two steps: the folder to sync (pre-filled with a given path), then the folder to sync it
    /// with and an optional plan name. Each step needs an existing folder; the two must differ
    /// and neither may lie inside the other.
    /// </summary>
    internal class ConfigWizardForm : Form
    {
        private Label mHeaderLabel;
        private Panel mLeftPage;
        private Label mLeftLabel;
        private TextBox mLeftTextBox;
        private Button mLeftBrowseButton;
        private Panel mRightPage;
        private Label mRightLabel;
        private TextBox mRightTextBox;
        private Button mRightBrowseButton;
        private Label mNameLabel;
        private TextBox mNameTextBox;
        private Label mErrorLabel;
        private Button mBackButton;
        private Button mNextButton;
        private Button mCancelButton;
        private ComponentResourceManager mResources = new ComponentResourceManager(typeof(ConfigWizardForm));

        public ConfigWizardForm(bool firstTime, string path)
        {
            InitializeComponent();
            Branding b = Branding.Instance;
            b.SetFont(this);
            b.SetWindowIcon(this);
            Text = String.Format(Text, b.GetName(Branding.NameType.Application));
            mHeaderLabel.Text = mResources.GetString(firstTime ? "FirstTime.Text" : "NewPlan.Text");
            mLeftTextBox.Text = path ?? string.Empty;
            ShowPage(false);
        }

        internal string LeftPath
        {
            get { return mLeftTextBox.Text.Trim(); }
        }

        internal string RightPath
        {
            get { return mRightTextBox.Text.Trim(); }
        }

        internal string PlanName
        {
            get { return mNameTextBox.Text.Trim(); }
        }

        private void ShowPage(bool right)
        {
            mLeftPage.Visible = !right;
            mRightPage.Visible = right;
            mBackButton.Enabled = right;
            mNextButton.Text = mResources.GetString(right ? "Finish.Text" : "mNextButton.Text");
            mErrorLabel.Text = string.Empty;
        }

        private static string Full(string path)
        {
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, '\\') + Path.DirectorySeparatorChar;
        }

        private void mNextButton_Click(object sender, EventArgs e)
        {
            string error = null;
            if (mLeftPage.Visible)
            {
                if (!Directory.Exists(LeftPath))
                {
                    error = "NoFolder.Text";
                }
                else
                {
                    ShowPage(true);
                    return;
                }
            }
            else if (!Directory.Exists(RightPath))
            {
                error = "NoFolder.Text";
            }
            else if (Full(LeftPath).StartsWith(Full(RightPath)) || Full(RightPath).StartsWith(Full(LeftPath)))
            {
                error = "SameFolder.Text";
            }
            else
            {
                DialogResult = DialogResult.OK;
                return;
            }
            mErrorLabel.Text = mResources.GetString(error);
        }

        private void Browse(TextBox box)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.SelectedPath = box.Text;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    box.Text = dlg.SelectedPath;
                }
            }
        }

        private void Apply(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                mResources.ApplyResources(c, c.Name);
                Apply(c);
            }
        }

        private void InitializeComponent()
        {
            mHeaderLabel = new Label { Name = "mHeaderLabel" };
            mLeftPage = new Panel { Name = "mLeftPage" };
            mLeftLabel = new Label { Name = "mLeftLabel" };
            mLeftTextBox = new TextBox { Name = "mLeftTextBox" };
            mLeftBrowseButton = new Button { Name = "mLeftBrowseButton" };
            mRightPage = new Panel { Name = "mRightPage" };
            mRightLabel = new Label { Name = "mRightLabel" };
            mRightTextBox = new TextBox { Name = "mRightTextBox" };
            mRightBrowseButton = new Button { Name = "mRightBrowseButton" };
            mNameLabel = new Label { Name = "mNameLabel" };
            mNameTextBox = new TextBox { Name = "mNameTextBox" };
            mErrorLabel = new Label { Name = "mErrorLabel", ForeColor = Color.Firebrick };
            mBackButton = new Button { Name = "mBackButton" };
            mNextButton = new Button { Name = "mNextButton" };
            mCancelButton = new Button { Name = "mCancelButton", DialogResult = DialogResult.Cancel };
            mLeftBrowseButton.Click += delegate { Browse(mLeftTextBox); };
            mRightBrowseButton.Click += delegate { Browse(mRightTextBox); };
            mBackButton.Click += delegate { ShowPage(false); };
            mNextButton.Click += new EventHandler(mNextButton_Click);
            mLeftPage.Controls.AddRange(new Control[] { mLeftLabel, mLeftTextBox, mLeftBrowseButton });
            mRightPage.Controls.AddRange(new Control[] { mRightLabel, mRightTextBox, mRightBrowseButton, mNameLabel, mNameTextBox });
            Controls.AddRange(new Control[] { mHeaderLabel, mLeftPage, mRightPage, mErrorLabel, mBackButton, mNextButton, mCancelButton });
            Apply(this);
            mResources.ApplyResources(this, "$this");
            mHeaderLabel.Font = new Font(Font.FontFamily, 10f, FontStyle.Bold);
            AcceptButton = mNextButton;
            CancelButton = mCancelButton;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
        }
    }
}
