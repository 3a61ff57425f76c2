/*
 * Starts a companion backup or sync executable, or tells an already running one to show its
 * window, and defines a branded form whose buttons start backup or restore. Main runs the startup
 * steps in a fixed order: logging, settings migration, product name, UI culture from config, OS
 * check, a single-instance guard around DoMain, and finally the updater. DoMain picks the
 * executable and two registered window messages from the product type, and stores the message ids
 * in static fields. It then either sends the open message to the window found by title or launches
 * the executable, reporting a metric on a worker thread. The form's constructor sets the UI
 * culture before building the controls, so resources load localized, and applies branding
 * afterwards.
 */
using System;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Resources;
using System.Drawing;
using System.Text;
using System.Globalization;
using System.Diagnostics;
using System.Configuration;
using System.Collections.Specialized; 

using Galvilix.Utility;
using Galvilix.Interop;

namespace Galvilix.BMU.Tools
{
    /// <summary>
    /// Summary description for BMULauncher.
    /// </summary>
    /// 
    [PermissionSetAttribute(SecurityAction.LinkDemand, Name = "FullTrust")]
    public sealed class BMULauncher : System.Windows.Forms.Form
    {
		/// <summary>
		/// Executable name of the updater; Main joins it to the install directory and also passes
		/// it to LaunchUpdater.CheckAndLaunchUpdater.
		/// </summary>
		private static string mGartelixUpdater = "GartelixUpdater.exe";
#region Win32
		/// <summary>
		/// Stays zero until DoMain registers it by name; RegisterWindowMessage gives every process
		/// the same id for the same string, which lets the running app recognise the message.
		/// </summary>
		private static uint sQuitGartelixMessage = 0;
		private static uint sOpenGartelixMessage = 0;
#endregion

		/// <summary>
		/// Set in DoBranding and substituted into the {0} placeholder of the welcome text.
		/// </summary>
		private static string mProductName;

		#region Controls
        private System.ComponentModel.Container components;
        private DevComponents.DotNetBar.PanelEx panelEx1;
        private DevComponents.DotNetBar.PanelEx panelEx2;
        private System.Windows.Forms.LinkLabel mHelpLinkLabel;
        private System.Windows.Forms.Button mBackUpNowButton;
        private System.Windows.Forms.Button mRestoreNowButton;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label mRestoreLabel;
        private System.Windows.Forms.Label mBackupLabel;
        private System.Windows.Forms.Label mWelcomeLabel;
        private System.Windows.Forms.Panel mTopPanel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel mBottomPanel;
        private System.Windows.Forms.PictureBox mPoweredByGartelixPic;
        private System.Windows.Forms.PictureBox mCompanyLogo;
		#endregion

		/// <summary>
		/// Every control takes its text, size and position from the form's resources keyed by its
		/// name, so renaming a control breaks its resource lookup. The Enter key triggers the
		/// backup button through AcceptButton.
		/// </summary>
		private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BMULauncher));
            this.panelEx1 = new DevComponents.DotNetBar.PanelEx();
            this.panelEx2 = new DevComponents.DotNetBar.PanelEx();
            this.mWelcomeLabel = new System.Windows.Forms.Label();
            this.mRestoreLabel = new System.Windows.Forms.Label();
            this.mBackUpNowButton = new System.Windows.Forms.Button();
            this.mBackupLabel = new System.Windows.Forms.Label();
            this.mRestoreNowButton = new System.Windows.Forms.Button();
            this.mHelpLinkLabel = new System.Windows.Forms.LinkLabel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.mTopPanel = new System.Windows.Forms.Panel();
            this.mCompanyLogo = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.mBottomPanel = new System.Windows.Forms.Panel();
            this.mPoweredByGartelixPic = new System.Windows.Forms.PictureBox();
            this.panelEx2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.mTopPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mCompanyLogo)).BeginInit();
            this.panel1.SuspendLayout();
            this.mBottomPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mPoweredByGartelixPic)).BeginInit();
            this.SuspendLayout();
            // 
            // panelEx1
            // 
            resources.ApplyResources(this.panelEx1, "panelEx1");
            this.panelEx1.Name = "panelEx1";
            this.panelEx1.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.panelEx1.Style.BackColor1.Alpha = ((byte)(150));
            this.panelEx1.Style.BackColor1.Color = System.Drawing.Color.Transparent;
            this.panelEx1.Style.BackColor2.Alpha = ((byte)(150));
            this.panelEx1.Style.BackColor2.Color = System.Drawing.Color.Transparent;
            this.panelEx1.Style.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelEx1.Style.BackgroundImage")));
            this.panelEx1.Style.BackgroundImagePosition = DevComponents.DotNetBar.eBackgroundImagePosition.Center;
            this.panelEx1.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarDockedBorder;
            this.panelEx1.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.panelEx1.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.panelEx1.Style.GradientAngle = 90;
            // 
            // panelEx2
            // 
            this.panelEx2.CanvasColor = System.Drawing.SystemColors.Control;
            this.panelEx2.Controls.Add(this.mWelcomeLabel);
            this.panelEx2.Controls.Add(this.mRestoreLabel);
            this.panelEx2.Controls.Add(this.mBackUpNowButton);
            this.panelEx2.Controls.Add(this.mBackupLabel);
            this.panelEx2.Controls.Add(this.mRestoreNowButton);
            resources.ApplyResources(this.panelEx2, "panelEx2");
            this.panelEx2.Name = "panelEx2";
            this.panelEx2.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.panelEx2.Style.BackColor1.Color = System.Drawing.Color.White;
            this.panelEx2.Style.BackColor2.Color = System.Drawing.Color.White;
            this.panelEx2.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarDockedBorder;
            this.panelEx2.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.panelEx2.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.panelEx2.Style.GradientAngle = 90;
            // 
            // mWelcomeLabel
            // 
            resources.ApplyResources(this.mWelcomeLabel, "mWelcomeLabel");
            this.mWelcomeLabel.Name = "mWelcomeLabel";
            // 
            // mRestoreLabel
            // 
            resources.ApplyResources(this.mRestoreLabel, "mRestoreLabel");
            this.mRestoreLabel.Name = "mRestoreLabel";
            // 
            // mBackUpNowButton
            // 
            this.mBackUpNowButton.BackColor = System.Drawing.SystemColors.Control;
            this.mBackUpNowButton.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.mBackUpNowButton, "mBackUpNowButton");
            this.mBackUpNowButton.ForeColor = System.Drawing.Color.Black;
            this.mBackUpNowButton.Name = "mBackUpNowButton";
            this.mBackUpNowButton.UseVisualStyleBackColor = false;
            this.mBackUpNowButton.Click += new System.EventHandler(this.mBackUpNowButton_Click);
            // 
            // mBackupLabel
            // 
            resources.ApplyResources(this.mBackupLabel, "mBackupLabel");
            this.mBackupLabel.Name = "mBackupLabel";
            // 
            // mRestoreNowButton
            // 
            this.mRestoreNowButton.BackColor = System.Drawing.SystemColors.Control;
            this.mRestoreNowButton.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.mRestoreNowButton, "mRestoreNowButton");
            this.mRestoreNowButton.ForeColor = System.Drawing.Color.Black;
            this.mRestoreNowButton.Name = "mRestoreNowButton";
            this.mRestoreNowButton.UseVisualStyleBackColor = false;
            this.mRestoreNowButton.Click += new System.EventHandler(this.mRestoreNowButton_Click);
            // 
            // mHelpLinkLabel
            // 
            resources.ApplyResources(this.mHelpLinkLabel, "mHelpLinkLabel");
            this.mHelpLinkLabel.BackColor = System.Drawing.Color.Transparent;
            this.mHelpLinkLabel.Cursor = System.Windows.Forms.Cursors.Help;
            this.mHelpLinkLabel.Name = "mHelpLinkLabel";
            this.mHelpLinkLabel.TabStop = true;
            this.mHelpLinkLabel.UseCompatibleTextRendering = true;
            this.mHelpLinkLabel.Click += new System.EventHandler(this.mHelpLinkLabel_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // mTopPanel
            // 
            this.mTopPanel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mTopPanel, "mTopPanel");
            this.mTopPanel.Controls.Add(this.mCompanyLogo);
            this.mTopPanel.Name = "mTopPanel";
            // 
            // mCompanyLogo
            // 
            resources.ApplyResources(this.mCompanyLogo, "mCompanyLogo");
            this.mCompanyLogo.ErrorImage = null;
            this.mCompanyLogo.InitialImage = null;
            this.mCompanyLogo.Name = "mCompanyLogo";
            this.mCompanyLogo.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Transparent;
            this.panel1.Controls.Add(this.mBottomPanel);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // mBottomPanel
            // 
            this.mBottomPanel.Controls.Add(this.mPoweredByGartelixPic);
            this.mBottomPanel.Controls.Add(this.mHelpLinkLabel);
            resources.ApplyResources(this.mBottomPanel, "mBottomPanel");
            this.mBottomPanel.Name = "mBottomPanel";
            // 
            // mPoweredByGartelixPic
            // 
            resources.ApplyResources(this.mPoweredByGartelixPic, "mPoweredByGartelixPic");
            this.mPoweredByGartelixPic.BackColor = System.Drawing.Color.Transparent;
            this.mPoweredByGartelixPic.Name = "mPoweredByGartelixPic";
            this.mPoweredByGartelixPic.TabStop = false;
            // 
            // BMULauncher
            // 
            this.AcceptButton = this.mBackUpNowButton;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.mTopPanel);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.panelEx2);
            this.Controls.Add(this.panelEx1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BMULauncher";
            this.panelEx2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.mTopPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.mCompanyLogo)).EndInit();
            this.panel1.ResumeLayout(false);
            this.mBottomPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.mPoweredByGartelixPic)).EndInit();
            this.ResumeLayout(false);

		}

		#region Resources, Cultures
		/// <summary>
		/// Main and DoMain are static and cannot use this field, so they build their own manager
		/// for the same resource set.
		/// </summary>
		private ResourceManager resources = new ResourceManager("Galvilix.BMU.Tools.FormStrings", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Field initializers run before the constructor body, so a missing CurrentCulture setting
        /// makes the CultureInfo constructor throw before the form exists.
        /// </summary>
        private CultureInfo ci = new CultureInfo(ConfigurationManager.AppSettings["CurrentCulture"], false);
		#endregion


		private string mArgString;

		public BMULauncher(string argString)
		{
			// ApplyResources in InitializeComponent reads the current UI culture, so it must be
			// set first for localized control text.
			Thread.CurrentThread.CurrentUICulture = ci;

			InitializeComponent();

			// Only the backup button uses these arguments, forwarding them to the launched
			// executable.
			mArgString = argString;

			// Runs after InitializeComponent because it changes the controls that method creates
			// and formats the welcome text loaded from resources.
			DoBranding();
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

			// A failure in the base disposal is logged and not rethrown.
			try
			{
				base.Dispose( disposing );
			}
			catch (Exception ex)
			{
				DBG.ERROR(ex.ToString());
			}
		}	

		#region Branding
		private void DoBranding()
		{                                                      
			Branding b = Branding.Instance;
																																
			b.SetFont(this);

			b.SetWindowName(this, Branding.NameType.Application);

			b.SetWindowIcon(this);

			b.SetWindowBackground(this);                                                                                                

			b.SetImage(mTopPanel, Branding.ImageType.BannerGraphic);

			b.SetAppLogo(mCompanyLogo);

			b.SetImage(mPoweredByGartelixPic, Branding.ImageType.CobrandedSolFooterBackground);

			b.SetPanelImage(panelEx1);

			b.SetButton(mBackUpNowButton);

			b.SetButton(mRestoreNowButton);

			mProductName = b.GetName(Branding.NameType.Application);

			// With a resource text of "Welcome to {0}" and a product name "App", the label reads
			// "Welcome to App".
			mWelcomeLabel.Text = string.Format(mWelcomeLabel.Text, mProductName);

			Color colorHelpLinkColor = b.GetColor(Branding.ColorType.HelpLabel);  
			// Color.Empty means branding gives no color, so the link keeps its resource color.
			if (colorHelpLinkColor != Color.Empty)
				mHelpLinkLabel.LinkColor = colorHelpLinkColor;
		}
		#endregion


		[STAThread]
		static void Main(string[] args) 
		{
			ResourceManager resources = new ResourceManager("Galvilix.BMU.Tools.FormStrings", Assembly.GetExecutingAssembly()); 

			// The log file is named after the executable, e.g. "JalbeNex.exe" logs to
			// "JalbeNex.exe.log".
			DBG.AddListener(Path.GetFileName(Application.ExecutablePath) + ".log");
			DBG.PrintHeader = true;

			// A failed migration is only logged, and startup continues.
			try
			{
				// Migrate settings and Memory files from 1.x to 2.0
				Utility.Migration();
			}
			catch (Exception ex)
			{
				DBG.ERROR(ex.ToString());
			}

			// Fallback name from the executable's folder: an executable in C:\Programs\App\x.exe
			// gives "App Launcher".
			string productName = Path.GetFileName(Path.GetDirectoryName(Application.ExecutablePath)) + " Launcher";
			
			try 
			{
				// Any branding failure leaves the folder-based fallback in place.
				productName = Branding.Instance.GetName(Branding.NameType.Application);
			}
			catch 
			{
			}

            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
            }
            catch (Exception e)
            {
                DBG.ERROR("### BMULauncher::Main() - Error reading .config file - " + e.ToString()); 
                MessageBox.Show(
                    string.Format(resources.GetString("LaunchErrorMsg.Text"), productName) + "  (JalbeNex.exe.config)",
                    string.Format(resources.GetString("LaunchErrorCaption.Text"), productName),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                // Returning here also skips the updater step at the end of Main.
                return;
            }

			try
			{
				if (!OSVersion.IsSupportedOS()) 
				{
					MessageBox.Show(
						string.Format(resources.GetString("UnsupportedOperatingSystemMsg.Text"), productName) ,
						resources.GetString("UnsupportedOperatingSystemCaption.Text"),
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);

					// Same early return: an unsupported OS starts neither DoMain nor the updater.
					return;
				}	

				try
				{
	                //Get a unique identifier for the Application (e.g. Launcher.exe)
					string strAppIdentifier = ConfigurationManager.AppSettings["ApplicationIdentifier"];
                    DBG.INFO("BMULauncher::Main() - Application Identifier: " + strAppIdentifier);
	
					// The guard is disposed when DoMain returns, and exceptions from DoMain fall
					// into the catch blocks below.
					using (SingleInstance
                        inst = new SingleInstance(strAppIdentifier))
					{
						if (inst.IsSingleInstance)
						{
							DoMain(args);
						}
						else
						{
                            DBG.WARNING(String.Format("*** BMULauncher::Main() - another instance of {0} is already running.", productName));
                            // A second copy asks the first to come forward, then continues to the
                            // updater step.
                            inst.RaiseOtherProcess();
						}
					}
				}
				catch (ApplicationException)
				{
                    // The log text links ApplicationException to a mutex held in another user
                    // session; this message box has no error icon.
                    DBG.ERROR("### BMULauncher::Main() - Unable to acquire single-instance mutex. There is another instance running in a different user session."); 
                    MessageBox.Show(
						String.Format(resources.GetString("SingleInstanceMsg.Text"), productName),
						String.Format(resources.GetString("SingleInstanceCaption.Text"), productName));
				}
				catch (Exception ex)
				{
                    // Any other failure shows the generic launch error, and the updater step still
                    // runs.
                    DBG.ERROR("### BMULauncher::Main() - Exception creating SingleInstance, launching app - " + ex.ToString());

                    MessageBox.Show(
                        String.Format(resources.GetString("LaunchErrorMsg.Text"), productName),
                        String.Format(resources.GetString("LaunchErrorCaption.Text"), productName),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
			}
			catch (Exception ex)
			{
                // Error launching, bring up message
                DBG.ERROR("### BMULauncher::Main() - Error launching app - " + ex.ToString());

                MessageBox.Show(
                    String.Format(resources.GetString("LaunchErrorMsg.Text"), productName),
                    String.Format(resources.GetString("LaunchErrorCaption.Text"), productName),
                    MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}


            //Auto-update: 
            //Start the updater, if it is installed, after the app launches
            try
            {
                // The updater is started directly only when CheckAndLaunchUpdater returns false
                // and the file exists; every exception here is swallowed.
                string szPath = Path.Combine(ConfigManager.Instance.InstallDir, mGartelixUpdater);
                if (!LaunchUpdater.CheckAndLaunchUpdater(productName, mGartelixUpdater) && File.Exists(szPath))
                {
                    System.Diagnostics.Process.Start(szPath); 
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Decides between signalling a running instance and launching a new one. Auto-start is
        /// true unless the registry check or the silent plan check turns it off.
        /// </summary>
        static void DoMain(string[] args)
        {	
			ResourceManager resources = new ResourceManager("Galvilix.BMU.Tools.FormStrings", Assembly.GetExecutingAssembly()); 

            // The setting is read again here; if it fails, Main's handlers report the exception as
            // a launch error.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);

			foreach (string s in args) 
			{
				DBG.INFO("args = " + s);
			}

			string szGartelixApp = null;
			string monitoWindow = null;

			// - silent mode
			bool bAutoStart = true ;
			bool bSilent = false;

            // Only the presence of the "silent" key matters here; all parsed keys are forwarded
            // later.
            HybridDictionary nCollection = ArgumentsParser.Parse(args);
            if (nCollection.Count > 0 && nCollection.Contains("silent"))
            {
                DBG.INFO("Silent mode");
                bSilent = true;
            }
            
            //Configuration.setting - NeedToCheckAutoStart
            //If true, then check Auto-Restart setting, or do not check
            string strNeedToCheckAutoStart = ConfigurationManager.AppSettings["NeedToCheckAutoStart"];
            // The registry is consulted only for a non-blank value that parses as true; AutoStart
            // defaults to "True", and unparsable text makes Convert.ToBoolean throw a
            // FormatException.
            if (strNeedToCheckAutoStart != null && strNeedToCheckAutoStart.Trim() != String.Empty && Convert.ToBoolean(strNeedToCheckAutoStart))
            {
                DBG.INFO("BMULauncher::DoMain() - NeedToCheckAutoStart = " + strNeedToCheckAutoStart);
                bAutoStart = Convert.ToBoolean(RegistryConfigInfo.Instance.GetValue("AutoStart", Boolean.TrueString));
            }
            else
            {
                DBG.INFO("BMULauncher::DoMain() - Don't need to check AutoStart");
            }

			// Only the exact string "Sync" selects the sync messages and executable; any other
			// type gets the backup ones.
			if (ConfigManager.Instance.ProductType == "Sync")
			{
				sQuitGartelixMessage = User32.RegisterWindowMessage("QuitGartelixAutoSync");
				sOpenGartelixMessage = User32.RegisterWindowMessage("OpenGartelixAutoSync");
				szGartelixApp = "GartelixAutoSync.exe";
				try
				{
					// For a silent launch of an "sgm" build, whether plans exist overrides the
					// registry value; if the check throws, the earlier value stays.
					if ( bSilent && VersionInfo.GetBuildType() == "sgm" )
					{

						bool hasPlans = CheckForPlans();
						if ( hasPlans )
							bAutoStart = true;
						else
							bAutoStart = false;
					}

				}
				catch ( Exception ex )
				{
					DBG.ERROR("Check for AutoSync plans" + ex.ToString());
				}
			}
			else
			{
				sQuitGartelixMessage = User32.RegisterWindowMessage("QuitGartelixAutoBackup");
				sOpenGartelixMessage = User32.RegisterWindowMessage("OpenGartelixAutoBackup");
				szGartelixApp = "GartelixBackup.exe";
			}

            DBG.INFO("BMULauncher::DoMain() - AutoStart = " + bAutoStart.ToString());

            monitoWindow = ConfigurationManager.AppSettings["MonitorShellWindow"];
            DBG.INFO("BMULauncher::DoMain() - Monitor Shell Window: " + monitoWindow);

            // Finds a window by its exact title from config; a positive handle means it is
            // running, so it is sent the open message and nothing is launched.
            int hWnd = User32.FindWindow(null, monitoWindow);				

			if (hWnd > 0)
			{
				DBG.INFO("Send OpenGartelixMessage to " + szGartelixApp);
				
				// bring up main window
				User32.SendMessage(hWnd, sOpenGartelixMessage, 0, 0);
			}
			else // No instance running
			{
                if (bAutoStart)
                {
                    DBG.INFO("BMULauncher::DoMain() - Try to launch " + szGartelixApp);

                    //Reconstruct the arguments
                    StringBuilder sbArgs = new StringBuilder();
                    // Arguments are rebuilt as "--key value "; bool values write no value, so
                    // {silent: true, plan: "x"} gives "--silent  --plan x ".
                    foreach (string key in nCollection.Keys)
                    {
                        sbArgs.AppendFormat("--{0} {1} ",
                                                key,
                    (nCollection[key].GetType() == typeof(bool)) ? "" : nCollection[key]);
                    }

					// A new Thread is a foreground thread by default, so the process stays alive
					// until the metric update finishes, even after the launch returns.
					ThreadStart uMetricWork = delegate {UpdateMetric();}; 
					Thread updateMetric = new Thread(uMetricWork); 
					updateMetric.Start(); 

					LaunchApp(sbArgs.ToString(), szGartelixApp);

                }
                else
                {
                    DBG.INFO("BMULauncher::DoMain() - Don't need to launch " + szGartelixApp);
                }
			}
		}
		/// <summary>
		/// Returns true if the "instances" folder under the product data path or any subfolder
		/// holds at least one .xml file. An empty path or a missing folder gives false.
		/// </summary>
		private static bool CheckForPlans()
		{
			bool returnVal = false;
			string path = Branding.GetProductDataPath();

			if ( !string.IsNullOrEmpty(path) )
			{
				string dataDir = Path.Combine(path, "instances");
				if ( !string.IsNullOrEmpty(dataDir) && Directory.Exists(dataDir) )
				{
					string[] fileEntries = Directory.GetFiles(dataDir, "*.xml", SearchOption.AllDirectories);
					if ( fileEntries.Length > 0 )
					{
						DBG.INFO( string.Format("BMULauncher::DoMain() - Number of plans: {0}", fileEntries.Length) );
						returnVal = true;
					}
					else
					{
						DBG.INFO( string.Format("BMULauncher::DoMain() - No plans.") );
						returnVal = false;
					}
				}
			}
			return returnVal;
		}//CheckForPlans

		private static void UpdateMetric()
		{
			// update metric
			UpdateMetricManager upm = new UpdateMetricManager(); 
			// The log line is written only after Update returns.
			upm.Update();
			DBG.INFO("BMULauncher::UpdateMetric() - Send Update metric...");
		}//UpdateMetric


		/// <summary>
		/// Launch GartelixBackup or GartelixAutoSync
		/// </summary>
		/// <param name="argString">argString the arguments passed into the Launcher, e.g. /silent --silent</param>
		/// <param name="szGartelixApp">where applicable this should contain the  =&lt;GartelixBackup.exe&gt; or =&lt;GartelixAutoSync.exe&gt;</param>
		private static void LaunchApp(string argString, string szGartelixApp)
		{
			// Pass arguments to the app
			string szArgs = argString;

			// The executable is resolved through PathToConfig and runs with the install directory
			// as its working directory.
			string szPath = ConfigManager.Instance.PathToConfig(szGartelixApp);

			ProcessStartInfo psi = new ProcessStartInfo(szPath);

			psi.Arguments = szArgs;
			// ErrorDialog takes effect only with UseShellExecute true and shows a dialog if the
			// start fails. A missing file is only logged.
			psi.ErrorDialog = true;
			psi.UseShellExecute = true;
			psi.WorkingDirectory = ConfigManager.Instance.InstallDir;

			if (File.Exists(szPath ))
			{
				Process.Start(psi);
			}
			else
			{
				DBG.ERROR("### BMULauncher::LaunchApp() - Application doesn't exist: " + szPath);
			}
		}

		private void mBackUpNowButton_Click(object sender, System.EventArgs e)
		{
			// Passes the constructor's arguments on, then ends the application's message loop.
			LaunchApp(mArgString, "GartelixBackup.exe");
			Application.Exit();
		}

		private void mRestoreNowButton_Click(object sender, System.EventArgs e)
		{
			// The restore executable is started with no arguments.
			LaunchApp("", "GartelixRestoreLauncher.exe");
			Application.Exit();
		}

        private void mHelpLinkLabel_Click(object sender, System.EventArgs e)
        {
            // Opens the help file in the configured "docs" folder at the "Configuring" topic.
            CheapHelp.ShowHelp(ConfigManager.Instance.PathToConfig("docs\\" + CheapHelp.GetHelpFileName()), "Configuring");
        } 
    }

}
