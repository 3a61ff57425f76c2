using System;
using System.Configuration;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

using Galvilix.Utility;
using System.Globalization;

namespace Gartelix.Client.AutoSync
{
	public class AboutBox : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components;
		private ResourceManager resourcesFormStrings = new ResourceManager("Gartelix.Client.AutoSync.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
		private PictureBox mPoweredByGartelixPic;
        private Label mConfigID;
        private System.Windows.Forms.Label mVersion;
		private System.Windows.Forms.Label mCopyright;
		private System.Windows.Forms.Label mProductName;
        private System.Windows.Forms.Button mOKBtn;
        private System.Windows.Forms.PictureBox mLogoPic;
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutBox));
			this.mLogoPic = new System.Windows.Forms.PictureBox();
            this.mPoweredByGartelixPic = new System.Windows.Forms.PictureBox();
            this.mConfigID = new System.Windows.Forms.Label();
            this.mVersion = new System.Windows.Forms.Label();
			this.mCopyright = new System.Windows.Forms.Label();
			this.mProductName = new System.Windows.Forms.Label();
			this.mOKBtn = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mPoweredByGartelixPic)).BeginInit();
            this.SuspendLayout();
            // 
            // mLogoPic
            // 
            this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
            this.mLogoPic.ErrorImage = null;
            resources.ApplyResources(this.mLogoPic, "mLogoPic");
            this.mLogoPic.InitialImage = null;
            this.mLogoPic.Name = "mLogoPic";
            this.mLogoPic.TabStop = false;
            // 
            // mPoweredByGartelixPic
            // 
            resources.ApplyResources(this.mPoweredByGartelixPic, "mPoweredByGartelixPic");
            this.mPoweredByGartelixPic.BackColor = System.Drawing.Color.Transparent;
            this.mPoweredByGartelixPic.Name = "mPoweredByGartelixPic";
            this.mPoweredByGartelixPic.TabStop = false;
            // 
            // mConfigID
            // 
            resources.ApplyResources(this.mConfigID, "mConfigID");
            this.mConfigID.BackColor = System.Drawing.Color.Transparent;
            this.mConfigID.Name = "mConfigID";
            // 
            // mVersion
            // 
            resources.ApplyResources(this.mVersion, "mVersion");
            this.mVersion.BackColor = System.Drawing.Color.Transparent;
            this.mVersion.Name = "mVersion";
            // 
            // mCopyright
            // 
            resources.ApplyResources(this.mCopyright, "mCopyright");
            this.mCopyright.BackColor = System.Drawing.Color.Transparent;
            this.mCopyright.Name = "mCopyright";
            // 
            // mProductName
            // 
            this.mProductName.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mProductName, "mProductName");
            this.mProductName.Name = "mProductName";
            // 
            // mOKBtn
            // 
            resources.ApplyResources(this.mOKBtn, "mOKBtn");
            this.mOKBtn.BackColor = System.Drawing.SystemColors.Control;
            this.mOKBtn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mOKBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mOKBtn.FlatAppearance.BorderSize = 0;
            this.mOKBtn.Name = "mOKBtn";
            this.mOKBtn.UseVisualStyleBackColor = false;
            // 
            // AboutBox
            // 
            this.AcceptButton = this.mOKBtn;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.CancelButton = this.mOKBtn;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.mPoweredByGartelixPic);
            this.Controls.Add(this.mConfigID);
            this.Controls.Add(this.mVersion);
            this.Controls.Add(this.mCopyright);
            this.Controls.Add(this.mProductName);
            this.Controls.Add(this.mOKBtn);
            this.Controls.Add(this.mLogoPic);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mPoweredByGartelixPic)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		public AboutBox()
		{
            // Must run before InitializeComponent, because ApplyResources uses the UI culture
            // current at that moment. If the setting is absent, the CultureInfo constructor
            // receives null and throws.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
			InitializeComponent();
            DoBranding();

			this.mVersion.Text = String.Format(resourcesFormStrings.GetString("AboutMessageVersion.Text"), VersionInfo.GetBuildVersion());
            // A newly generated GUID is passed as the default. When AnonymousID has no stored
            // value, the dialog can therefore show a different identifier each time it opens,
            // since this code never writes the value back.
            String anonymousId = (string)RegistryConfigInfo.Instance.GetValue("AnonymousID", Guid.NewGuid().ToString());
            this.mConfigID.Text = String.Format(resourcesFormStrings.GetString("AboutMessageConfigId.Text"), anonymousId);
		}

        private void DoBranding()
        {
            Branding oBranding = Branding.Instance;
            oBranding.SetFont(this);
            oBranding.SetWindowName(this, Branding.NameType.SHORT);
            oBranding.SetWindowIcon(this);
            // SetWindowBackground reports whether a custom background was applied. Only in that
            // case are the four text labels given the branded text colour.
            bool bCustom = oBranding.SetWindowBackground(this);
            if (bCustom == true)
            {
                oBranding.SetRegularTextColor(mProductName);
                oBranding.SetRegularTextColor(mCopyright);
                oBranding.SetRegularTextColor(mVersion);
                oBranding.SetRegularTextColor(mConfigID);
            }
            oBranding.SetImage(mLogoPic, Branding.ImageType.PERSONAL_DISPLAY_LOGO);
            oBranding.SetImage(mPoweredByGartelixPic, Branding.ImageType.SMALL_LOGO);
            oBranding.SetButton(mOKBtn);
            // The chained assignment gives the window title and the product label the same short
            // name. The next line then appends the description on a second line of the label only,
            // so the title stays on one line.
            this.Text = mProductName.Text = oBranding.GetName(Branding.NameType.SHORT);
            mProductName.Text += "\n" + oBranding.GetName(Branding.NameType.SHORT_DESCRIPTION);
            mCopyright.Text = oBranding.GetName(Branding.NameType.RIGHTS);
        }
    }
}
