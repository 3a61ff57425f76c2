/*
 * Shows the evaluation prompt for a trial copy. The constructor sets the UI culture from the app
 * config, builds the designer controls, then applies branding, which fills the product and company
 * names into the label format strings. It then shows the remaining trial days from TimeBomb. The
 * buy and product-key buttons close the form only when the shell call returns true. The center
 * button may first ask for an email address, then opens the sync monitor and closes. Callers can
 * replace the two main labels and the center button text, and set CenterButtonType before the user
 * clicks.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.Configuration;
using System.Threading;
using System.Globalization;
using Microsoft.Win32;

using Galvilix.Utility;

namespace Gartelix.Client.AutoSync
{
	/// <summary>
	/// Evaluation form offering purchase, product key entry or trial use.
	/// </summary>
	public class EvalForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Receives every button action; assigned after DoBranding, so branding code must not
		/// depend on it.
		/// </summary>
		private AutoSyncMonitorShell mShell;
		private string mProductName;
		private string mCompany;
		/// <summary>
		/// Unless a caller sets CenterButtonType, this holds the enum's default value 0, which is
		/// UseFreeTial, so the email check in mCenterBtn_Click applies.
		/// </summary>
		private ButtonType mCenterButtonType;
		private System.Windows.Forms.Label mThankYouLabel;
		private System.Windows.Forms.Label mNoticeDisplayLabel;
		private System.Windows.Forms.Label mEvaluationVersionLabel;
		private System.Windows.Forms.Button mBuyNowBtn;
		private System.Windows.Forms.Button mEnterSerialBtn;
		private System.Windows.Forms.Button mCenterBtn;
		private System.Windows.Forms.PictureBox mLogoPic;
		private System.Windows.Forms.Label mBuyNowOrUseTrialLabel;
		private System.Windows.Forms.Label mEnterProductKeyLabel;
		private System.ComponentModel.Container components = null;
		// Resource Manager - Used to localization
		private ResourceManager resourcesFormStrings = new ResourceManager("Gartelix.Client.AutoSync.FormStrings", Assembly.GetExecutingAssembly());
		public ButtonType CenterButtonType
		{
			get
			{
				return mCenterButtonType;
			}
			set
			{
				mCenterButtonType = value;
			}
		}

		public enum ButtonType
		{
			UseFreeTial,
			ExpiredTrial,
			EnterProductKey,
			BuyNow
		};

		/// <summary>
		/// The culture must be set before InitializeComponent so ApplyResources loads the localized
		/// texts. A missing or unknown CurrentUICulture setting makes the CultureInfo constructor
		/// throw.
		/// </summary>
		public EvalForm(AutoSyncMonitorShell shell)
		{
			//
			// Required for Windows Form Designer support
			//
			// Fix culture (not set automatically for some reason)
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);

			InitializeComponent();
			// Runs after InitializeComponent because it reads the designer texts as format strings
			// and overwrites them.
			DoBranding();

			mShell = shell;

			SetExpiredPeriod();
		}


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
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EvalForm));
			this.mThankYouLabel = new System.Windows.Forms.Label();
			this.mEnterProductKeyLabel = new System.Windows.Forms.Label();
			this.mBuyNowOrUseTrialLabel = new System.Windows.Forms.Label();
			this.mNoticeDisplayLabel = new System.Windows.Forms.Label();
			this.mEvaluationVersionLabel = new System.Windows.Forms.Label();
			this.mBuyNowBtn = new System.Windows.Forms.Button();
			this.mCenterBtn = new System.Windows.Forms.Button();
			this.mEnterSerialBtn = new System.Windows.Forms.Button();
			this.mLogoPic = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
			this.SuspendLayout();
			// 
			// mThankYouLabel
			// 
			this.mThankYouLabel.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mThankYouLabel, "mThankYouLabel");
			this.mThankYouLabel.ForeColor = System.Drawing.SystemColors.WindowText;
			this.mThankYouLabel.Name = "mThankYouLabel";
			// 
			// mEnterProductKeyLabel
			// 
			this.mEnterProductKeyLabel.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mEnterProductKeyLabel, "mEnterProductKeyLabel");
			this.mEnterProductKeyLabel.Name = "mEnterProductKeyLabel";
			// 
			// mBuyNowOrUseTrialLabel
			// 
			this.mBuyNowOrUseTrialLabel.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mBuyNowOrUseTrialLabel, "mBuyNowOrUseTrialLabel");
			this.mBuyNowOrUseTrialLabel.Name = "mBuyNowOrUseTrialLabel";
			// 
			// mNoticeDisplayLabel
			// 
			this.mNoticeDisplayLabel.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mNoticeDisplayLabel, "mNoticeDisplayLabel");
			this.mNoticeDisplayLabel.ForeColor = System.Drawing.SystemColors.GrayText;
			this.mNoticeDisplayLabel.Name = "mNoticeDisplayLabel";
			// 
			// mEvaluationVersionLabel
			// 
			this.mEvaluationVersionLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(204)))), ((int)(((byte)(0)))));
			resources.ApplyResources(this.mEvaluationVersionLabel, "mEvaluationVersionLabel");
			this.mEvaluationVersionLabel.ForeColor = System.Drawing.Color.White;
			this.mEvaluationVersionLabel.Name = "mEvaluationVersionLabel";
			// 
			// mBuyNowBtn
			// 
			this.mBuyNowBtn.BackColor = System.Drawing.SystemColors.Control;
			this.mBuyNowBtn.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mBuyNowBtn.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(this.mBuyNowBtn, "mBuyNowBtn");
			this.mBuyNowBtn.Name = "mBuyNowBtn";
			this.mBuyNowBtn.UseVisualStyleBackColor = false;
			this.mBuyNowBtn.Click += new System.EventHandler(this.mBuyNowBtn_Click);
			// 
			// mCenterBtn
			// 
			this.mCenterBtn.BackColor = System.Drawing.SystemColors.Control;
			this.mCenterBtn.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mCenterBtn.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(this.mCenterBtn, "mCenterBtn");
			this.mCenterBtn.Name = "mCenterBtn";
			this.mCenterBtn.UseVisualStyleBackColor = false;
			this.mCenterBtn.Click += new System.EventHandler(this.mCenterBtn_Click);
			// 
			// mEnterSerialBtn
			// 
			this.mEnterSerialBtn.BackColor = System.Drawing.SystemColors.Control;
			this.mEnterSerialBtn.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mEnterSerialBtn.FlatAppearance.BorderSize = 0;
			resources.ApplyResources(this.mEnterSerialBtn, "mEnterSerialBtn");
			this.mEnterSerialBtn.Name = "mEnterSerialBtn";
			this.mEnterSerialBtn.UseVisualStyleBackColor = false;
			this.mEnterSerialBtn.Click += new System.EventHandler(this.mEnterSerialBtn_Click);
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
			// EvalForm
			// 
			this.AcceptButton = this.mCenterBtn;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Controls.Add(this.mLogoPic);
			this.Controls.Add(this.mEnterSerialBtn);
			this.Controls.Add(this.mCenterBtn);
			this.Controls.Add(this.mBuyNowBtn);
			this.Controls.Add(this.mEvaluationVersionLabel);
			this.Controls.Add(this.mNoticeDisplayLabel);
			this.Controls.Add(this.mBuyNowOrUseTrialLabel);
			this.Controls.Add(this.mEnterProductKeyLabel);
			this.Controls.Add(this.mThankYouLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EvalForm";
			this.ShowInTaskbar = false;
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

        #region Branding

		private void DoBranding()
		{
			Branding branding = Branding.Instance;

			branding.SetFont(this);
			branding.SetWindowIcon(this, Branding.IconType.Reduced);

			// The returned flag decides whether label text colors are rebranded; when false, the
			// designer colors stay.
			bool doit = branding.SetWindowBackground(this);
			if (doit == true)
			{
				branding.SetRegularTextColor(mThankYouLabel);
				branding.SetRegularTextColor(mEnterProductKeyLabel);
				branding.SetRegularTextColor(mBuyNowOrUseTrialLabel);
				branding.SetRegularTextColor(this.mNoticeDisplayLabel);
			}

			// Banding for mLogoPic
			branding.SetImage(this.mLogoPic, Branding.ImageType.ClientLogo);

			doit = branding.SetBackColor(this.mEvaluationVersionLabel, Branding.ColorType.LabelBackground);
			if (doit == true)
			{
				branding.SetTextColor(this.mEvaluationVersionLabel, Branding.ColorType.LabelText);
			}

			// Buttons
			branding.SetButton(mEnterSerialBtn);
			branding.SetButton(mBuyNowBtn);
			branding.SetButton(mCenterBtn);

			// The form title and labels are formatted with the product name as argument {0}.
			// Running this twice would find the placeholders already replaced.
			mProductName = branding.GetName(Branding.NameType.Product);

			// Set form and labels
			this.Text = string.Format(this.Text, mProductName);
			this.mThankYouLabel.Text = string.Format(this.mThankYouLabel.Text, mProductName);
			this.mBuyNowOrUseTrialLabel.Text = string.Format(this.mBuyNowOrUseTrialLabel.Text, mProductName);

			mCompany = branding.GetName(Branding.NameType.Corporarion);
			this.mEnterProductKeyLabel.Text = string.Format(this.mEnterProductKeyLabel.Text, mCompany);
		}
        #endregion


		private void mBuyNowBtn_Click(object sender, System.EventArgs e)
		{
			// If DoPurchase returns false, the form stays open so the user can choose another
			// option.
			if(mShell.DoPurchase() == true)
			{
				Close();
			}
		}

		private void mCenterBtn_Click(object sender, System.EventArgs e)
		{
			
			// Added for code to use automatically handle Email Registration
			if (mCenterButtonType == ButtonType.UseFreeTial && Galvilix.Utility.VersionInfo.GetBuildType() != "sgm")
			{
				String aString = (String)Galvilix.Utility.RegistryConfigInfo.Instance.GetValue("EmailSent", String.Empty);
				if (aString == String.Empty)
				{
					DBG.INFO("EvalForm::mCenterBtn_Click() - Free trial, prompt user for email address");
                    mShell.ShowRegisterEmailForm(false);
				} 
				else 
				{
					DBG.INFO("EvalForm::mCenterBtn_Click() - Email already sent for free trial - " + aString);
				}
			}

            // Runs on every path, whether or not the email form was shown.
            mShell.ShowSyncMonitor();
			Close();

		}

		private void mEnterSerialBtn_Click(object sender, System.EventArgs e)
		{
			if(mShell.DoRegister() == true)
			{
				Close();
			}
		}

		public void SetLabel1(string text, bool largeFont)
		{
			mEnterProductKeyLabel.Text = text;

			// Keeps the label's font face and style and changes only the size, 11 points or 16
			// when largeFont is true.
			float newFontSize = 11.0f;
			if (largeFont == true)
			{
				newFontSize = 16.0f;
			}

			mEnterProductKeyLabel.Font = new Font(mEnterProductKeyLabel.Font.Name,
											      newFontSize,
												  mEnterProductKeyLabel.Font.Style);
		}

		/// <summary>
		/// Same sizing rule as SetLabel1, applied to the second label.
		/// </summary>
		public void SetLabel2(string text, bool largeFont)
		{
			mBuyNowOrUseTrialLabel.Text = text;

			float newFontSize = 11.0f;
			if (largeFont == true)
			{
				newFontSize = 16.0f;
			}

			mBuyNowOrUseTrialLabel.Font = new Font(mBuyNowOrUseTrialLabel.Font.Name,
												   newFontSize,
												   mBuyNowOrUseTrialLabel.Font.Style);
		}

        public void SetCenterButton(string text)
        {
            mCenterBtn.Text = text;
        }

		private void SetExpiredPeriod()
		{
			TimeSpan span = TimeBomb.RemainingTime();
			// Days is whole days, truncated. For example, 20 hours left gives 0, which shows the
			// expired text, as does a negative span. One day and 5 hours gives 1, which takes the
			// singular "Day.Text"; 2 or more takes "Days.Text".
			if (span.Days <= 0)
			{
				mEvaluationVersionLabel.Text = string.Format(resourcesFormStrings.GetString("EvaluationPeriodExpired.Text"), new Object[] { });
			} 
			else 
			{
				string dayString = span.Days < 2 ? resourcesFormStrings.GetString("Day.Text") : resourcesFormStrings.GetString("Days.Text");
				mEvaluationVersionLabel.Text = string.Format(resourcesFormStrings.GetString("EvaluationPeriodRemaining.Text"), span.Days, dayString);
			}

			DBG.INFO("EvalForm::SetExpiredPeriod() - " + span.Days + " days remaining");
		}
	}
}
