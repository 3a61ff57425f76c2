using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Galvilix.Utility;

namespace Galvilix.BMU
{
    /// <summary>
    /// Asks for the product key (only when registering) and the e-mail address, with the kind of
    /// use and whether to hear of updates. OK is offered once an address (and a key) is entered;
    /// the key is checked by the caller, not here.
    /// </summary>
    public class RegisterEmailForm : Form
    {
        private Label mRegisterLabel;
        private Label mEnterProductKeyLabel;
        private Label mSerialLabel;
        private TextBox mSerialTextBox;
        private Label mEmailLabel;
        private TextBox mEmailTextBox;
        private RadioButton mPersonalRadioButton;
        private RadioButton mBusinessRadioButton;
        private CheckBox mUpdateCheckBox;
        private Button mOKButton;
        private Button mCancelButton;
        private bool mRegister;

        public RegisterEmailForm(bool register, string pubKey, Branding.NameType nameType)
        {
            InitializeComponent();
            mRegister = register;
            Branding b = Branding.Instance;
            b.SetFont(this);
            b.SetWindowIcon(this);
            b.SetButton(mOKButton);
            b.SetButton(mCancelButton);
            string product = b.GetName(nameType);
            if (product.Length == 0)
            {
                product = b.GetName(Branding.NameType.Application);
            }
            Text = String.Format(Text, product);
            mRegisterLabel.Text = String.Format(mRegisterLabel.Text, product);
            mEnterProductKeyLabel.Text = String.Format(mEnterProductKeyLabel.Text, product);
            mSerialLabel.Visible = mSerialTextBox.Visible = register;
            EnableOK(this, EventArgs.Empty);
        }

        public string Title
        {
            set { Text = value; }
        }

        public string RegisterLabelText
        {
            set { mRegisterLabel.Text = value; }
        }

        public string EnterProductKeyLabelText
        {
            set { mEnterProductKeyLabel.Text = value; }
        }

        public string SerialNumber
        {
            get { return mSerialTextBox.Text.Trim(); }
        }

        public string Email
        {
            get { return mEmailTextBox.Text.Trim(); }
        }

        public bool PersonalUseChecked
        {
            get { return mPersonalRadioButton.Checked; }
        }

        public bool BusinessUseChecked
        {
            get { return mBusinessRadioButton.Checked; }
        }

        public bool UpdateChecked
        {
            get { return mUpdateCheckBox.Checked; }
        }

        private void EnableOK(object sender, EventArgs e)
        {
            mOKButton.Enabled = Email.IndexOf('@') > 0 && (!mRegister || SerialNumber.Length > 0);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(RegisterEmailForm));
            mRegisterLabel = new Label { Name = "mRegisterLabel" };
            mEnterProductKeyLabel = new Label { Name = "mEnterProductKeyLabel" };
            mSerialLabel = new Label { Name = "mSerialLabel" };
            mSerialTextBox = new TextBox { Name = "mSerialTextBox" };
            mEmailLabel = new Label { Name = "mEmailLabel" };
            mEmailTextBox = new TextBox { Name = "mEmailTextBox" };
            mPersonalRadioButton = new RadioButton { Name = "mPersonalRadioButton" };
            mBusinessRadioButton = new RadioButton { Name = "mBusinessRadioButton" };
            mUpdateCheckBox = new CheckBox { Name = "mUpdateCheckBox" };
            mOKButton = new Button { Name = "mOKButton", DialogResult = DialogResult.OK };
            mCancelButton = new Button { Name = "mCancelButton", DialogResult = DialogResult.Cancel };
            mSerialTextBox.TextChanged += new EventHandler(EnableOK);
            mEmailTextBox.TextChanged += new EventHandler(EnableOK);
            Controls.AddRange(new Control[] { mRegisterLabel, mEnterProductKeyLabel, mSerialLabel, mSerialTextBox, mEmailLabel, mEmailTextBox,
                mPersonalRadioButton, mBusinessRadioButton, mUpdateCheckBox, mOKButton, mCancelButton });
            foreach (Control c in Controls)
            {
                resources.ApplyResources(c, c.Name);
            }
            resources.ApplyResources(this, "$this");
            mRegisterLabel.Font = new Font(Font.FontFamily, 10f, FontStyle.Bold);
            AcceptButton = mOKButton;
            CancelButton = mCancelButton;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
        }
    }
}
