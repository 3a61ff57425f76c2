/*
 * Shows a fixed-size OK/Cancel dialog laid out from the form's resources, styled by the branding
 * and titled with the OEM name. Enter and Escape press OK and Cancel, and each closes the dialog
 * with its DialogResult.
 */
using System;
using System.Windows.Forms;
using Galvilix.Utility;

namespace Galvilix.BMU
{
    /// <summary>
    /// Offers to register the product with the OEM drive that was found: the user's e-mail
    /// address, OK/Cancel. The key comes from the drive's registration afterwards.
    /// </summary>
    public class RegisterWDEmail : Form
    {
        private Label mInfoLabel;
        private Label mEmailLabel;
        private TextBox mEmailTextBox;
        private Button mOKButton;
        private Button mCancelButton;

        public RegisterWDEmail(IRegisterExternalDevice device, string oem)
        {
            InitializeComponent();
            Branding b = Branding.Instance;
            b.SetFont(this);
            b.SetWindowIcon(this);
            b.SetButton(mOKButton);
            b.SetButton(mCancelButton);
            // The caption and info text from the resources are format templates: {0} takes the OEM
            // name, and {1} in the info text takes the application name.
            Text = String.Format(Text, oem);
            mInfoLabel.Text = String.Format(mInfoLabel.Text, oem, b.GetName(Branding.NameType.Application));
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RegisterWDEmail));
            this.mInfoLabel = new System.Windows.Forms.Label();
            this.mEmailLabel = new System.Windows.Forms.Label();
            this.mEmailTextBox = new System.Windows.Forms.TextBox();
            this.mOKButton = new System.Windows.Forms.Button();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // mInfoLabel
            // 
            resources.ApplyResources(this.mInfoLabel, "mInfoLabel");
            this.mInfoLabel.Name = "mInfoLabel";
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
            // mOKButton
            // 
            resources.ApplyResources(this.mOKButton, "mOKButton");
            this.mOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mOKButton.Name = "mOKButton";
            // 
            // mCancelButton
            // 
            resources.ApplyResources(this.mCancelButton, "mCancelButton");
            this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mCancelButton.Name = "mCancelButton";
            // 
            // RegisterWDEmail
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.mInfoLabel);
            this.Controls.Add(this.mEmailLabel);
            this.Controls.Add(this.mEmailTextBox);
            this.Controls.Add(this.mOKButton);
            this.Controls.Add(this.mCancelButton);
            this.AcceptButton = this.mOKButton;
            this.CancelButton = this.mCancelButton;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ResumeLayout(false);
        }
        #endregion
    }
}
