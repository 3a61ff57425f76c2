/*
 * Collects feedback in a dialog that owns one ErrorReport. AddInfo feeds both the report and the
 * visible list of attachment titles. Reading Report copies the comment and e-mail boxes into that
 * report, so read it after the dialog closes with OK.
 */
using System;
using System.Windows.Forms;
using Galvilix.Utility;

namespace Galvilix.BMU
{
    /// <summary>
    /// Asks the user for a comment (and optionally an e-mail address) and lists the texts that go
    /// with it; Send closes with OK, and Report then holds everything.
    /// </summary>
    public class FeedbackForm : Form
    {
        private Label mIntroLabel;
        private Label mEmailLabel;
        private TextBox mEmailTextBox;
        private Label mCommentLabel;
        private TextBox mCommentTextBox;
        private Label mAttachedLabel;
        private ListBox mAttachedListBox;
        private Button mSendButton;
        private Button mCancelButton;
        private ErrorReport mReport = new ErrorReport();

        public FeedbackForm()
        {
            InitializeComponent();
            Branding b = Branding.Instance;
            b.SetFont(this);
            b.SetWindowIcon(this);
            b.SetButton(mSendButton);
            b.SetButton(mCancelButton);
            string product = b.GetName(Branding.NameType.Application);
            Text = String.Format(Text, product);
            // Resource texts may hold {0} for the product name; the title and the intro both get
            // it.
            mIntroLabel.Text = String.Format(mIntroLabel.Text, product);
        }

        public void AddInfo(string title, string text)
        {
            mReport.AddInfo(title, text);
            // Only the title is listed; the text itself goes into the report but is not shown.
            mAttachedListBox.Items.Add(title);
        }

        public ErrorReport Report
        {
            get
            {
                // The report is refreshed from the boxes on every read, taking the text as typed
                // and untrimmed.
                mReport.Comment = mCommentTextBox.Text;
                mReport.Email = mEmailTextBox.Text;
                return mReport;
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Send closes with OK whatever the boxes hold; Enter and Esc act as Send and Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FeedbackForm));
            this.mIntroLabel = new System.Windows.Forms.Label();
            this.mEmailLabel = new System.Windows.Forms.Label();
            this.mEmailTextBox = new System.Windows.Forms.TextBox();
            this.mCommentLabel = new System.Windows.Forms.Label();
            this.mCommentTextBox = new System.Windows.Forms.TextBox();
            this.mAttachedLabel = new System.Windows.Forms.Label();
            this.mAttachedListBox = new System.Windows.Forms.ListBox();
            this.mSendButton = new System.Windows.Forms.Button();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // mIntroLabel
            // 
            resources.ApplyResources(this.mIntroLabel, "mIntroLabel");
            this.mIntroLabel.Name = "mIntroLabel";
            // 
            // mEmailLabel
            // 
            resources.ApplyResources(this.mEmailLabel, "mEmailLabel");
            this.mEmailLabel.Name = "mEmailLabel";
            // 
            // mEmailTextBox
            // 
            resources.ApplyResources(this.mEmailTextBox, "mEmailTextBox");
            this.mEmailTextBox.Name = "mEmailTextBox";
            // 
            // mCommentLabel
            // 
            resources.ApplyResources(this.mCommentLabel, "mCommentLabel");
            this.mCommentLabel.Name = "mCommentLabel";
            // 
            // mCommentTextBox
            // 
            resources.ApplyResources(this.mCommentTextBox, "mCommentTextBox");
            this.mCommentTextBox.AcceptsReturn = true;
            this.mCommentTextBox.Name = "mCommentTextBox";
            // 
            // mAttachedLabel
            // 
            resources.ApplyResources(this.mAttachedLabel, "mAttachedLabel");
            this.mAttachedLabel.Name = "mAttachedLabel";
            // 
            // mAttachedListBox
            // 
            resources.ApplyResources(this.mAttachedListBox, "mAttachedListBox");
            this.mAttachedListBox.Name = "mAttachedListBox";
            // 
            // mSendButton
            // 
            resources.ApplyResources(this.mSendButton, "mSendButton");
            this.mSendButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mSendButton.Name = "mSendButton";
            // 
            // mCancelButton
            // 
            resources.ApplyResources(this.mCancelButton, "mCancelButton");
            this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mCancelButton.Name = "mCancelButton";
            // 
            // FeedbackForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.mIntroLabel);
            this.Controls.Add(this.mEmailLabel);
            this.Controls.Add(this.mEmailTextBox);
            this.Controls.Add(this.mCommentLabel);
            this.Controls.Add(this.mCommentTextBox);
            this.Controls.Add(this.mAttachedLabel);
            this.Controls.Add(this.mAttachedListBox);
            this.Controls.Add(this.mSendButton);
            this.Controls.Add(this.mCancelButton);
            this.AcceptButton = this.mSendButton;
            this.CancelButton = this.mCancelButton;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ResumeLayout(false);
        }
        #endregion
    }
}
