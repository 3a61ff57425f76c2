/*
 * Runs a two-page dialog in one window. ShowPage toggles which panel is visible, and
 * mNextButton_Click treats that visibility as the only record of the current step. Next on the
 * first page only checks that the folder exists. On the second page it checks the second folder,
 * then compares both folders as normalised full paths before closing with OK. The caller reads the
 * trimmed LeftPath, RightPath and PlanName after ShowDialog returns.
 */
using System;
using System.ComponentModel;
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
        /// <summary>
        /// Supplies the localised page texts (header, Finish, error messages) from the same
        /// resources the designer code applies.
        /// </summary>
        private ComponentResourceManager mResources = new ComponentResourceManager(typeof(ConfigWizardForm));

        public ConfigWizardForm(bool firstTime, string path)
        {
            InitializeComponent();
            Branding b = Branding.Instance;
            b.SetFont(this);
            b.SetWindowIcon(this);
            // Any {0} in the resource title is replaced with the application name.
            Text = String.Format(Text, b.GetName(Branding.NameType.Application));
            mHeaderLabel.Text = mResources.GetString(firstTime ? "FirstTime.Text" : "NewPlan.Text");
            // A null path leaves the first page's box empty.
            mLeftTextBox.Text = (path != null) ? path : string.Empty;
            // Starts on the first page with no error text.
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
            // On the second page the button reads Finish, but it still runs mNextButton_Click.
            mNextButton.Text = mResources.GetString(right ? "Finish.Text" : "mNextButton.Text");
            // Every page change clears the previous page's error.
            mErrorLabel.Text = string.Empty;
        }

        /// <summary>
        /// Normalises a folder for prefix comparison: it takes the full path, strips trailing
        /// separators and appends exactly one. For example, C:\Data and C:\Data\ both become
        /// C:\Data\, and C:\Data2 becomes C:\Data2\, which does not start with C:\Data\.
        /// </summary>
        private static string Full(string path)
        {
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, '\\') + Path.DirectorySeparatorChar;
        }

        private void mNextButton_Click(object sender, EventArgs e)
        {
            string error = null;
            // The visible panel tells which step is active.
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
                // Setting DialogResult closes the modal dialog and makes ShowDialog return OK.
                DialogResult = DialogResult.OK;
                return;
            }
            // Reached only after a failed check; the message stays until the next failed check or
            // page change.
            mErrorLabel.Text = mResources.GetString(error);
        }

        private void Browse(TextBox box)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                // The dialog starts from whatever is typed, and cancelling it leaves the box
                // unchanged.
                dlg.SelectedPath = box.Text;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    box.Text = dlg.SelectedPath;
                }
            }
        }

        private void mLeftBrowseButton_Click(object sender, EventArgs e)
        {
            Browse(mLeftTextBox);
        }

        private void mRightBrowseButton_Click(object sender, EventArgs e)
        {
            Browse(mRightTextBox);
        }

        private void mBackButton_Click(object sender, EventArgs e)
        {
            // Going back keeps the second page's entries, and the first folder is checked again on
            // the next Next.
            ShowPage(false);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Cancel has DialogResult.Cancel and is the form's CancelButton, so Cancel and Esc close
        /// without any checks. Next has no DialogResult, so Enter always goes through the page
        /// checks.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigWizardForm));
            this.mHeaderLabel = new System.Windows.Forms.Label();
            this.mLeftPage = new System.Windows.Forms.Panel();
            this.mLeftLabel = new System.Windows.Forms.Label();
            this.mLeftTextBox = new System.Windows.Forms.TextBox();
            this.mLeftBrowseButton = new System.Windows.Forms.Button();
            this.mRightPage = new System.Windows.Forms.Panel();
            this.mRightLabel = new System.Windows.Forms.Label();
            this.mRightTextBox = new System.Windows.Forms.TextBox();
            this.mRightBrowseButton = new System.Windows.Forms.Button();
            this.mNameLabel = new System.Windows.Forms.Label();
            this.mNameTextBox = new System.Windows.Forms.TextBox();
            this.mErrorLabel = new System.Windows.Forms.Label();
            this.mBackButton = new System.Windows.Forms.Button();
            this.mNextButton = new System.Windows.Forms.Button();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.mLeftPage.SuspendLayout();
            this.mRightPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // mHeaderLabel
            // 
            resources.ApplyResources(this.mHeaderLabel, "mHeaderLabel");
            this.mHeaderLabel.Font = new System.Drawing.Font(this.Font.FontFamily, 10F, System.Drawing.FontStyle.Bold);
            this.mHeaderLabel.Name = "mHeaderLabel";
            // 
            // mLeftPage
            // 
            resources.ApplyResources(this.mLeftPage, "mLeftPage");
            this.mLeftPage.Controls.Add(this.mLeftLabel);
            this.mLeftPage.Controls.Add(this.mLeftTextBox);
            this.mLeftPage.Controls.Add(this.mLeftBrowseButton);
            this.mLeftPage.Name = "mLeftPage";
            // 
            // mLeftLabel
            // 
            resources.ApplyResources(this.mLeftLabel, "mLeftLabel");
            this.mLeftLabel.Name = "mLeftLabel";
            // 
            // mLeftTextBox
            // 
            resources.ApplyResources(this.mLeftTextBox, "mLeftTextBox");
            this.mLeftTextBox.Name = "mLeftTextBox";
            // 
            // mLeftBrowseButton
            // 
            resources.ApplyResources(this.mLeftBrowseButton, "mLeftBrowseButton");
            this.mLeftBrowseButton.Name = "mLeftBrowseButton";
            this.mLeftBrowseButton.Click += new System.EventHandler(this.mLeftBrowseButton_Click);
            // 
            // mRightPage
            // 
            resources.ApplyResources(this.mRightPage, "mRightPage");
            this.mRightPage.Controls.Add(this.mRightLabel);
            this.mRightPage.Controls.Add(this.mRightTextBox);
            this.mRightPage.Controls.Add(this.mRightBrowseButton);
            this.mRightPage.Controls.Add(this.mNameLabel);
            this.mRightPage.Controls.Add(this.mNameTextBox);
            this.mRightPage.Name = "mRightPage";
            // 
            // mRightLabel
            // 
            resources.ApplyResources(this.mRightLabel, "mRightLabel");
            this.mRightLabel.Name = "mRightLabel";
            // 
            // mRightTextBox
            // 
            resources.ApplyResources(this.mRightTextBox, "mRightTextBox");
            this.mRightTextBox.Name = "mRightTextBox";
            // 
            // mRightBrowseButton
            // 
            resources.ApplyResources(this.mRightBrowseButton, "mRightBrowseButton");
            this.mRightBrowseButton.Name = "mRightBrowseButton";
            this.mRightBrowseButton.Click += new System.EventHandler(this.mRightBrowseButton_Click);
            // 
            // mNameLabel
            // 
            resources.ApplyResources(this.mNameLabel, "mNameLabel");
            this.mNameLabel.Name = "mNameLabel";
            // 
            // mNameTextBox
            // 
            resources.ApplyResources(this.mNameTextBox, "mNameTextBox");
            this.mNameTextBox.Name = "mNameTextBox";
            // 
            // mErrorLabel
            // 
            resources.ApplyResources(this.mErrorLabel, "mErrorLabel");
            this.mErrorLabel.ForeColor = System.Drawing.Color.Firebrick;
            this.mErrorLabel.Name = "mErrorLabel";
            // 
            // mBackButton
            // 
            resources.ApplyResources(this.mBackButton, "mBackButton");
            this.mBackButton.Name = "mBackButton";
            this.mBackButton.Click += new System.EventHandler(this.mBackButton_Click);
            // 
            // mNextButton
            // 
            resources.ApplyResources(this.mNextButton, "mNextButton");
            this.mNextButton.Name = "mNextButton";
            this.mNextButton.Click += new System.EventHandler(this.mNextButton_Click);
            // 
            // mCancelButton
            // 
            resources.ApplyResources(this.mCancelButton, "mCancelButton");
            this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mCancelButton.Name = "mCancelButton";
            // 
            // ConfigWizardForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.mHeaderLabel);
            this.Controls.Add(this.mLeftPage);
            this.Controls.Add(this.mRightPage);
            this.Controls.Add(this.mErrorLabel);
            this.Controls.Add(this.mBackButton);
            this.Controls.Add(this.mNextButton);
            this.Controls.Add(this.mCancelButton);
            this.AcceptButton = this.mNextButton;
            this.CancelButton = this.mCancelButton;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.mLeftPage.ResumeLayout(false);
            this.mLeftPage.PerformLayout();
            this.mRightPage.ResumeLayout(false);
            this.mRightPage.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
