using System;
using System.ComponentModel;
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
        private IRegisterExternalDevice mDevice;

        public RegisterWDEmail(IRegisterExternalDevice device, string oem)
        {
            InitializeComponent();
            mDevice = device;
            Branding b = Branding.Instance;
            b.SetFont(this);
            b.SetWindowIcon(this);
            b.SetButton(mOKButton);
            b.SetButton(mCancelButton);
            Text = String.Format(Text, oem);
            mInfoLabel.Text = String.Format(mInfoLabel.Text, oem, b.GetName(Branding.NameType.Application));
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(RegisterWDEmail));
            mInfoLabel = new Label { Name = "mInfoLabel" };
            mEmailLabel = new Label { Name = "mEmailLabel" };
            mEmailTextBox = new TextBox { Name = "mEmailTextBox" };
            mOKButton = new Button { Name = "mOKButton", DialogResult = DialogResult.OK };
            mCancelButton = new Button { Name = "mCancelButton", DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { mInfoLabel, mEmailLabel, mEmailTextBox, mOKButton, mCancelButton });
            foreach (Control c in Controls)
            {
                resources.ApplyResources(c, c.Name);
            }
            resources.ApplyResources(this, "$this");
            AcceptButton = mOKButton;
            CancelButton = mCancelButton;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
        }
    }
}
