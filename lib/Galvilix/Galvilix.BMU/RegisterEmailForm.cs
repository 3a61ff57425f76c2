/*
 * Collects registration or e-mail details in a dialog whose OK button follows the entries.
 * EnableOK runs once in the constructor and again on every change to the e-mail or key box. After
 * OK the caller reads the trimmed e-mail and key, the use choice and the updates flag. The Title
 * and label setters replace the formatted resource texts, so set them after construction.
 */
using System;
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
        /// <summary>
        /// True when the product key is asked for; EnableOK then also requires a key.
        /// </summary>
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
            // An empty name for the requested kind falls back to the application name.
            if (product.Length == 0)
            {
                product = b.GetName(Branding.NameType.Application);
            }
            Text = String.Format(Text, product);
            mRegisterLabel.Text = String.Format(mRegisterLabel.Text, product);
            mEnterProductKeyLabel.Text = String.Format(mEnterProductKeyLabel.Text, product);
            // Hidden when not registering, so the key box stays as loaded and goes unchecked by
            // EnableOK.
            mSerialLabel.Visible = mSerialTextBox.Visible = register;
            // Sets OK's state for the starting texts, before any typing.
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
            // Needs an '@' after at least one character of the trimmed address. For example, "a@b"
            // and "a@" pass, while "@b" and "ab" fail.
            mOKButton.Enabled = Email.IndexOf('@') > 0 && (!mRegister || SerialNumber.Length > 0);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Only the e-mail and key boxes are wired to EnableOK. OK closes through its DialogResult,
        /// and Enter triggers it only while it is enabled.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RegisterEmailForm));
            this.mRegisterLabel = new System.Windows.Forms.Label();
            this.mEnterProductKeyLabel = new System.Windows.Forms.Label();
            this.mSerialLabel = new System.Windows.Forms.Label();
            this.mSerialTextBox = new System.Windows.Forms.TextBox();
            this.mEmailLabel = new System.Windows.Forms.Label();
            this.mEmailTextBox = new System.Windows.Forms.TextBox();
            this.mPersonalRadioButton = new System.Windows.Forms.RadioButton();
            this.mBusinessRadioButton = new System.Windows.Forms.RadioButton();
            this.mUpdateCheckBox = new System.Windows.Forms.CheckBox();
            this.mOKButton = new System.Windows.Forms.Button();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // mRegisterLabel
            // 
            resources.ApplyResources(this.mRegisterLabel, "mRegisterLabel");
            this.mRegisterLabel.Font = new System.Drawing.Font(this.Font.FontFamily, 10F, System.Drawing.FontStyle.Bold);
            this.mRegisterLabel.Name = "mRegisterLabel";
            // 
            // mEnterProductKeyLabel
            // 
            resources.ApplyResources(this.mEnterProductKeyLabel, "mEnterProductKeyLabel");
            this.mEnterProductKeyLabel.Name = "mEnterProductKeyLabel";
            // 
            // mSerialLabel
            // 
            resources.ApplyResources(this.mSerialLabel, "mSerialLabel");
            this.mSerialLabel.Name = "mSerialLabel";
            // 
            // mSerialTextBox
            // 
            resources.ApplyResources(this.mSerialTextBox, "mSerialTextBox");
            this.mSerialTextBox.Name = "mSerialTextBox";
            this.mSerialTextBox.TextChanged += new System.EventHandler(this.EnableOK);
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
            this.mEmailTextBox.TextChanged += new System.EventHandler(this.EnableOK);
            // 
            // mPersonalRadioButton
            // 
            resources.ApplyResources(this.mPersonalRadioButton, "mPersonalRadioButton");
            this.mPersonalRadioButton.Name = "mPersonalRadioButton";
            // 
            // mBusinessRadioButton
            // 
            resources.ApplyResources(this.mBusinessRadioButton, "mBusinessRadioButton");
            this.mBusinessRadioButton.Name = "mBusinessRadioButton";
            // 
            // mUpdateCheckBox
            // 
            resources.ApplyResources(this.mUpdateCheckBox, "mUpdateCheckBox");
            this.mUpdateCheckBox.Name = "mUpdateCheckBox";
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
            // RegisterEmailForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.mRegisterLabel);
            this.Controls.Add(this.mEnterProductKeyLabel);
            this.Controls.Add(this.mSerialLabel);
            this.Controls.Add(this.mSerialTextBox);
            this.Controls.Add(this.mEmailLabel);
            this.Controls.Add(this.mEmailTextBox);
            this.Controls.Add(this.mPersonalRadioButton);
            this.Controls.Add(this.mBusinessRadioButton);
            this.Controls.Add(this.mUpdateCheckBox);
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
