using System;
using System.Collections.Generic;
using System.ComponentModel;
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
            mIntroLabel.Text = String.Format(mIntroLabel.Text, product);
        }

        public void AddInfo(string title, string text)
        {
            mReport.AddInfo(title, text);
            mAttachedListBox.Items.Add(title);
        }

        public ErrorReport Report
        {
            get
            {
                mReport.Comment = mCommentTextBox.Text;
                mReport.Email = mEmailTextBox.Text;
                return mReport;
            }
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FeedbackForm));
            mIntroLabel = new Label { Name = "mIntroLabel" };
            mEmailLabel = new Label { Name = "mEmailLabel" };
            mEmailTextBox = new TextBox { Name = "mEmailTextBox" };
            mCommentLabel = new Label { Name = "mCommentLabel" };
            mCommentTextBox = new TextBox { Name = "mCommentTextBox", AcceptsReturn = true };
            mAttachedLabel = new Label { Name = "mAttachedLabel" };
            mAttachedListBox = new ListBox { Name = "mAttachedListBox" };
            mSendButton = new Button { Name = "mSendButton", DialogResult = DialogResult.OK };
            mCancelButton = new Button { Name = "mCancelButton", DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { mIntroLabel, mEmailLabel, mEmailTextBox, mCommentLabel, mCommentTextBox, mAttachedLabel, mAttachedListBox, mSendButton, mCancelButton });
            foreach (Control c in Controls)
            {
                resources.ApplyResources(c, c.Name);
            }
            resources.ApplyResources(this, "$this");
            AcceptButton = mSendButton;
            CancelButton = mCancelButton;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
        }
    }
}
