/*
 * Offers an update to the user and, if they accept, installs it. It either reuses an installer
 * already cached in the user's application-data temp folder, or streams one from the update URL
 * into a temporary file and copies that into the cache. The Yes handler drives the flow: it builds
 * the cache path, then calls DownloadUpdate, then InstallUpdate. InstallUpdate starts the cached
 * package or, when direct download is off, opens the configured URL in a browser. Download state
 * lives in fields so the Cancel handler can close the open streams and delete the temporary file
 * while the download loop is still running.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.Configuration;
using Galvilix.Utility;

namespace Galvilix.BMU.Tools
{
	public class InstallUpdateForm : Form
	{
        /// <summary>
        /// Static, so the chosen installer path is shared by every instance of the form; it is set
        /// before InstallUpdate runs and read only there.
        /// </summary>
        static private string UpdatePath = string.Empty;
        /// <summary>
        /// The UpdateManager object that contains all information about the location and new version of the update
        /// </summary>
        private UpdateManager updateMgr;

		private System.Windows.Forms.Button mYesButton;
		private System.Windows.Forms.Button mLaterButton;
		private System.Windows.Forms.Label mUpdateDescLabel;
		private System.Windows.Forms.ProgressBar progressBar1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button mCancelButton;

        private ResourceManager resources = new ResourceManager("Galvilix.BMU.Tools.FormStrings", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Built when the form is created; a missing CurrentCulture setting passes null to the
        /// CultureInfo constructor, which throws, so the form cannot be constructed.
        /// </summary>
        private CultureInfo ci = new CultureInfo(ConfigurationManager.AppSettings["CurrentCulture"], false);

        private string mProductName = string.Empty;

        //this boolean determines whether the stream and file stream are to be closed

        private bool needToCloseStreams = false;
        //declare the two classes needed to work with the web
        private System.IO.FileStream FileStreamer;
        /// <summary>
        /// Both streams stay open across DoEvents calls so the Cancel handler can reach them;
        /// needToCloseStreams records whether they are currently open.
        /// </summary>
        private System.IO.Stream sDownloadStream;
		
		/// <summary>
		/// Defaults to true, so the one-argument constructor always runs the downloaded package;
		/// false makes InstallUpdate open mUrl in a browser instead.
		/// </summary>
		private bool mDirectDownload = true;
		private string mUrl = String.Empty;
		
        /// <summary>
        /// The temporary file path
        /// </summary>
        private string tempFile = string.Empty;

		/// <summary>
		/// Creates the dialog that offers to download and install the update
		/// </summary>
		/// <param name="UpdateManager">UpdateManager object that contains all information about the location and version of the update.</param>
		public InstallUpdateForm(UpdateManager UpdateManager)
		{
            // Set before InitializeComponent so the control resources applied there, and later
            // resource strings, are looked up in the configured culture.
            Thread.CurrentThread.CurrentUICulture = ci;
            InitializeComponent();
            updateMgr = UpdateManager;
            // Runs after InitializeComponent because it restyles the controls created there and
            // formats the label text they loaded.
            DoBranding();
		}

		/// <summary>
		/// Chains to the first constructor, so culture, controls and branding are set up before the
		/// download mode and URL are stored.
		/// </summary>
		public InstallUpdateForm(UpdateManager UpdateManager, bool directDownload, string url)
			: this(UpdateManager)
		{
			mDirectDownload = directDownload;
			mUrl = url;
		}

        public void DoBranding()
        {
            Branding b = Branding.Instance;

            b.SetFont(this);
            b.SetWindowIcon(this);

            // The label text color changes only when a background image was applied; otherwise the
            // label keeps its default color.
            bool usingImageBackground = b.SetWindowBackground(this);
            if (usingImageBackground)
            {
                b.SetRegularTextColor(this.mUpdateDescLabel);
            }
            b.SetButton(this.mYesButton);
            b.SetButton(this.mLaterButton);
            b.SetButton(this.mCancelButton);

            // The product name fills a {0} placeholder in the label text loaded from resources;
            // text without a placeholder is left unchanged.
            this.mProductName = b.GetName(Branding.NameType.ProductOnly);

            // post-formatting
            this.mUpdateDescLabel.Text = String.Format(this.mUpdateDescLabel.Text, this.mProductName);

        }

		/// <summary>
		/// When the yes button is clicked, download the new version of the application
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
            // Stays empty if reading the settings throws; the directory step then throws and is
            // logged, and Path.Combine below yields just the file name, resolved against the
            // current directory.
            string strPathUpdate = string.Empty;

            try
            {
                string strApplicationData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                string strCompanyName = ConfigurationManager.AppSettings["CompanyName"];
                string strProductName = ConfigurationManager.AppSettings["ProductName"];
                // Gives ApplicationData\CompanyName\ProductName\temp; a missing setting becomes an
                // empty segment.
                strPathUpdate = string.Format("{0}\\{1}\\{2}\\{3}", strApplicationData, strCompanyName, strProductName, "temp");
            }
            catch (System.Exception ex)
            {
                DBG.ERROR("### BMULauncher::InstallUpdateForm()- " + ex.ToString());
            }

            try
            {
                if (!System.IO.Directory.Exists(strPathUpdate))
                {
                    DBG.INFO("BMULauncher::InstallUpdateForm() - Creating directory " + strPathUpdate);
                    System.IO.Directory.CreateDirectory(strPathUpdate);
                }
            }
            catch (System.Exception ex)
            {
                DBG.ERROR("### BMULauncher::InstallUpdateForm()- " + ex.ToString());
            }

            // The file name is everything after the last slash: for "a/b/setup.exe" nIndex is 3,
            // so the substring starts at 4 with length 13-3-1=9, giving "setup.exe". With no slash
            // nIndex is -1 and the whole URL is used.
            int nIndex = updateMgr.UpdateVersion.URL.LastIndexOf("/");
            string fileName = updateMgr.UpdateVersion.URL.Substring(nIndex + 1, updateMgr.UpdateVersion.URL.Length - nIndex - 1);

            string strPathFileName = System.IO.Path.Combine(strPathUpdate, fileName);
            
            DBG.INFO("BMULauncher::InstallUpdateForm() - Checking if " + strPathFileName + " exists");
            // An installer already present in the cache folder is started without downloading
            // again.
            if (System.IO.File.Exists(strPathFileName))
            {
                UpdatePath = strPathFileName;

                DBG.INFO("BMULauncher::InstallUpdateForm() - " + strPathFileName + " exists, start installing");
                InstallUpdate();
            }
            else
            {
                try
                {
                    //get a file location for the temporary file
                    tempFile = System.IO.Path.GetTempFileName();
                DBG.INFO("InstallUpdateForme::DownloadUpdate() - download path :  " + updateMgr.UpdateVersion.URL + " to : " + tempFile);

                // false means the download failed or was stopped from Cancel; those paths delete
                // tempFile themselves, so the copy below finds nothing to copy.
                bool nResult = DownloadUpdate(updateMgr.UpdateVersion.URL, this.progressBar1, tempFile);

                // Copies with overwrite into the cache folder, then the temporary file is removed.
                if (System.IO.File.Exists(tempFile))
                {
                    System.IO.File.Copy(tempFile, strPathFileName, true);
                }
                if (System.IO.File.Exists(tempFile))
                {
                    System.IO.File.Delete(tempFile);
                }

                DBG.INFO("InstallUpdateForme::DownloadUpdate() - The major update was successfully downloaded, about to launch installation.");
                UpdatePath = strPathFileName;

                // Only a successful download leads to installation, though UpdatePath is set
                // either way.
                if (nResult) InstallUpdate();
                }
                catch (Exception ex)
                {
                    DBG.ERROR("### InstallUpdateForme::DownloadUpdate() - " + ex.ToString());
                }	
            }
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			DBG.INFO("InstallUpdateForm::button2_Click() - The latest update couldn't be installed, because user click \"Remind me later\" button.");			Close();
		}

		/// <summary>
		/// Switches the dialog into progress mode, then copies the HTTP response body to Filename
		/// in 1024-byte chunks, advancing pProgress and pumping messages so Cancel can be clicked.
		/// Returns true only when the end of the stream is reached with the streams still open. On
		/// any exception it closes what was opened, deletes tempFile and returns false.
		/// </summary>
		private bool DownloadUpdate(string strURL, ProgressBar pProgress, string Filename)
		{
            mUpdateDescLabel.Text = resources.GetString("DownloadMessage.Text");
			mLaterButton.Visible = false;
            mYesButton.Visible = false;
            mCancelButton.Visible = true;
            progressBar1.Visible = true;

			bool ReturnBoolean = false;
			System.Net.HttpWebRequest request;
			System.Net.HttpWebResponse response;
			//set up a buffer byte array (1 kb buffer file size), noting they have to be bytes, as a stream is a 
			// byte stream
			byte[] buffer = new byte[1024];
			// this variable will be used to determine how many bytes are left to read	
			int bytesize = 0;

			try
			{
				//use a filestream to write to the file
				FileStreamer = new System.IO.FileStream(Filename,System.IO.FileMode.Create);
				// use a webresponse to determine the file size.
				request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(strURL);
				response = (System.Net.HttpWebResponse)request.GetResponse();
				//Get the Download stream of the new install file
				sDownloadStream = request.GetResponse().GetResponseStream();
				//set the progress max to the maximum length of the file, when the server sends one.
				if (response.ContentLength >= 0)
				{
					// Set only when the server reports a length; otherwise the bar keeps its
					// existing maximum and stays full once reached.
					pProgress.Maximum = System.Convert.ToInt32(response.ContentLength);
				}
				//this marks the streams as open, so they have to be closed
				needToCloseStreams = true;
				// Read returns 0 at end of stream; the loop also ends once Cancel has cleared
				// needToCloseStreams during DoEvents.
				do
				{
					//read 1kb or sets it to zero if you've reached end of file.
					bytesize = sDownloadStream.Read(buffer,0,1024);
					//have the filestreamer to write x(1024 or 0) bytes.

					FileStreamer.Write(buffer,0,bytesize);

					//doesn't matter how many bytes but adds it to your progress bar
					if((pProgress.Value + bytesize) <= pProgress.Maximum)
					{
						// A chunk that would pass the maximum pins the bar there instead: with
						// maximum 2500, after 2048 bytes a further 1024 gives 3072, so the value
						// becomes 2500. DoEvents runs only in this branch.
						pProgress.Value += bytesize;
						Application.DoEvents();
					}
					else
					{
						pProgress.Value = pProgress.Maximum;
					}
				} while (bytesize != 0 && needToCloseStreams == true);
				//if you reach the end of file reading. This should set the progress bar to its maximum.
				pProgress.Value = pProgress.Maximum;
				//close off all the streams if they are still running.
				if(needToCloseStreams == true)
				{
					// Reached only when Cancel has not already closed the streams; this is the
					// only place that sets the success result.
					sDownloadStream.Close();
					FileStreamer.Close();
					needToCloseStreams = false;
					ReturnBoolean = true;
				}
			}
			catch(Exception ex)
			{
				DBG.ERROR("### InstallUpdateForme::DownloadUpdate() - " + ex.ToString());

				//close the streams opened before the failure, so the file can be deleted
				if (sDownloadStream != null)
				{
					sDownloadStream.Close();
				}
				if (FileStreamer != null)
				{
					FileStreamer.Close();
				}
				needToCloseStreams = false;

				// Deletes tempFile rather than Filename; the Yes handler passes tempFile, so both
				// name the same file.
				if (System.IO.File.Exists(tempFile))
				{
					System.IO.File.Delete(tempFile);
				}

				return false;
			}
			return ReturnBoolean;
		}

        /// <summary>
        /// Installs the new version of the application
        /// </summary>
        private void InstallUpdate()
        {
			// With direct download off, the stored URL is opened and the form closes without
			// running anything downloaded.
			if (!mDirectDownload)
			{
				InternetBrowser.LaunchBrowser(mUrl);
                this.Close();
				return;
			}

            try
            {
                // Blocks the UI thread for three seconds; the form closes only if starting the
                // package succeeds, otherwise the error is logged and the dialog stays open.
                System.Threading.Thread.Sleep(3000);
                //launch the installation package
                System.Diagnostics.Process.Start(UpdatePath);
                this.Close();
            }
            catch (Exception e)
            {
                DBG.ERROR("### InstallUpdateForm::InstallUpdate() - " + e.ToString());
            }
        }

        private void mCancelButton_Click(object sender, System.EventArgs e)
        {
            // The form closes first, then the streams held by a running download are closed and
            // the flag cleared, which ends the download loop at its next check; the partial
            // temporary file is then deleted.
            this.Close();
            if (needToCloseStreams == true)
            {
                sDownloadStream.Close();
                FileStreamer.Close();
                needToCloseStreams = false;
            }

            if (System.IO.File.Exists(tempFile))
            {
                System.IO.File.Delete(tempFile);
            }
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallUpdateForm));
			this.mYesButton = new System.Windows.Forms.Button();
			this.mLaterButton = new System.Windows.Forms.Button();
			this.mUpdateDescLabel = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.mCancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// mYesButton
			// 
			resources.ApplyResources(this.mYesButton, "mYesButton");
			this.mYesButton.Name = "mYesButton";
			this.mYesButton.UseVisualStyleBackColor = true;
			this.mYesButton.Click += new System.EventHandler(this.button1_Click);
			// 
			// mLaterButton
			// 
			resources.ApplyResources(this.mLaterButton, "mLaterButton");
			this.mLaterButton.Name = "mLaterButton";
			this.mLaterButton.UseVisualStyleBackColor = true;
			this.mLaterButton.Click += new System.EventHandler(this.button2_Click);
			// 
			// mUpdateDescLabel
			// 
			resources.ApplyResources(this.mUpdateDescLabel, "mUpdateDescLabel");
			this.mUpdateDescLabel.Name = "mUpdateDescLabel";
			// 
			// progressBar1
			// 
			resources.ApplyResources(this.progressBar1, "progressBar1");
			this.progressBar1.Name = "progressBar1";
			// 
			// mCancelButton
			// 
			resources.ApplyResources(this.mCancelButton, "mCancelButton");
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.UseVisualStyleBackColor = true;
			this.mCancelButton.Click += new System.EventHandler(this.mCancelButton_Click);
			// 
			// InstallUpdateForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.mCancelButton);
			this.Controls.Add(this.mUpdateDescLabel);
			this.Controls.Add(this.mLaterButton);
			this.Controls.Add(this.mYesButton);
			this.Controls.Add(this.progressBar1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InstallUpdateForm";
			this.ResumeLayout(false);

		}

		#endregion
	}
}
