/*
 * Shows one sync job's live state as a panel with a left and a right folder, each with a drive
 * icon, a file and byte total and a free-space label. The constructor reads drive types, UNC paths
 * and rule folder paths from settings, then InitJob subscribes to the job's message sink
 * controller and starts the update timer. Controller events arrive on the controller's own thread,
 * so their handlers store fields or marshal work with BeginInvoke. Each timer tick runs
 * UpdateView, which polls the controller and rebuilds text, totals, free space and icons. The last
 * sync time is loaded on Load and saved on Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.Configuration;
using System.Threading;

// Interop Section
using Gartelix.Client;
using Galvilix.Interop;
using Galvilix.Utility;
using Gartelix.Client.DriveDetection;

// Galvilix Section
using Galvilix.DataClad;

using Galvilix.DataClad.Providers;
using Galvilix.DataClad.Utility;
using Galvilix.DataClad.UI;
using XMLSettings;

namespace Gartelix.Client.AutoSync
{
    /// <summary>
    /// Panel showing the status of a single sync job.
    /// </summary>
    public class JobItemPanel : UserControl
    {
        #region private Member Variables

		/// <summary>
		/// Localized format strings for every label text in this panel, looked up by keys such as
		/// "TotalFiles.Text"; an absent key makes GetString return null, and String.Format then
		/// throws.
		/// </summary>
		private ResourceManager resourcesFormStrings = new ResourceManager("Gartelix.Client.AutoSync.FormStrings", Assembly.GetExecutingAssembly());
		/// <summary>
		/// Culture used only to display LastSyncTime with the "G" pattern; persisting uses the
		/// invariant culture instead. The "CurrentUICulture" app setting must name a valid culture,
		/// otherwise constructing the panel throws.
		/// </summary>
		private CultureInfo ci = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);

        /// <summary>
        /// Owning main form; UpdateView calls EnableRemove on it in most status branches, and the
        /// left icon's click passes its Shell to the error log dialog. It is assigned after InitJob
        /// has already started the update timer.
        /// </summary>
        private MainForm2 mGartelixMain;
        /// <summary>
        /// Icons placed on the left picture box at the end of UpdateView: user intervention first,
        /// then errors, then warnings.
        /// </summary>
        private Image mUIRImage;
        private Image mJobHasWarningsImage;
        private Image mJobHasErrorsImage;
        /// <summary>
        /// Minimum gap between free-space refreshes in UpdateStatsLabel; the totals text is
        /// rewritten on every call, but free space is read only when more than 5 seconds have
        /// passed since mStatusLabelLastTime.
        /// </summary>
        private TimeSpan mStatusLabelInterval = new TimeSpan(0, 0, 5);
        private DateTime mStatusLabelLastTime;
        private Image mSourceImage;
        /// <summary>
        /// Idle tracking for CheckSyncFullFlag: mNeedToResetIdleTime is raised by a syncing or
        /// pending status, and the first waiting status after that copies the current time into
        /// mLastTimeActive.
        /// </summary>
        private DateTime mLastTimeActive;
        private bool mNeedToResetIdleTime;
        /// <summary>
        /// A full sync is treated as finished once both its start and the last activity are more
        /// than 30 seconds in the past while the status is waiting.
        /// </summary>
        private TimeSpan mIdleInterval = new TimeSpan(0, 0, 30);
        /// <summary>
        /// Holds the SyncPairStats attached to the last finished full sync, replaced on each such
        /// finish.
        /// </summary>
        private SyncPairStats mStats;
        /// <summary>
        /// Background walkers created by DoTally when the controller reports no backed up files;
        /// each one replaces its side's total when its walk ends.
        /// </summary>
        private System.Threading.Thread mLeftTallyThread;
        private System.Threading.Thread mRightTallyThread;
        /// <summary>
        /// Per-side file and byte totals; written by the tally threads, UpdateTallyLabel and
        /// UpdateSyncedFile, and read by UpdateStatsLabel, which shows the larger of these and the
        /// controller's own figures.
        /// </summary>
        private FSTally2Info mLeftTotal = new FSTally2Info(0, 0);
        private FSTally2Info mRightTotal = new FSTally2Info(0, 0);
        /// <summary>
        /// Literal folder paths from the job's processing rules, set by SetPathLabel; they stay
        /// null if no matching rule exists, and Directory.Exists(null) then simply reports false.
        /// </summary>
        private String mLeftFolderPath;
        private String mRightFolderPath;
        /// <summary>
        /// UNC forms of the folders from instance settings, null when the setting is empty. They
        /// apply only to a DEDICATED_DRIVE side: the tally walk and explore clicks prefer them,
        /// while the connection checks and free-space display fall back to them when the literal
        /// path is not found.
        /// </summary>
        private String mUNCLeftFolderPath;
        private String mUNCRightFolderPath;
        /// <summary>
        /// Start as FIXED_DISK and are overwritten by GetDriveType in the constructor; they choose
        /// the icons, the tally and explore paths, and whether the right side is checked through
        /// FTP.
        /// </summary>
        private MDriveType mLeftDriveType = MDriveType.FIXED_DISK;
        private MDriveType mRightDriveType = MDriveType.FIXED_DISK;
        /// <summary>
        /// Connected and disconnected icons for each side, resolved once in JobItemPanel_Load and
        /// swapped by UpdateImageStatus on every tick.
        /// </summary>
        private Image mLeftImageOn;
        private Image mLeftImageOff;
        private Image mRightImageOn;
        private Image mRightImageOff;
        /// <summary>
        /// Keys into the image cache, built in JobItemPanel_Load as the provider's InstanceID plus
        /// "-left" or "-right".
        /// </summary>
        private String mLeftDriveID;
        private String mRightDriveID;

        /// <summary>
        /// Set from destination status events on the controller thread; when false, UpdateView
        /// hides both transfer arrows.
        /// </summary>
        private bool mbDeviceIsConnected = true;
        /// <summary>
        /// True from a full-sync begin event until the matching finish event or CheckSyncFullFlag's
        /// idle timeout; it switches the status text to its in-progress forms and limits
        /// UpdateTallyInfo to the matching folder.
        /// </summary>
        private bool bFullSyncRunning = false;
        /// <summary>
        /// Incremented by finish events that carry no attachment while no full sync runs, and reset
        /// to zero when a full sync finishes.
        /// </summary>
        private long mSyncedFileCounter = 0;
        private DateTime mFullSyncStart;
        /// <summary>
        /// Display line with the last sync time, possibly followed by a low-space note; copied into
        /// mFileInProgressLabel and appended to the status text when waiting. Null until a time is
        /// loaded or a sync finishes.
        /// </summary>
        private String mLastUpdateText;
        /// <summary>
        /// DateTime.MinValue until GetLastUpdateTime finds a stored value or a finish event
        /// arrives; Dispose persists whatever it holds.
        /// </summary>
        private DateTime mLastSyncTime = DateTime.MinValue;
        /// <summary>
        /// Remembers a disconnect so that only the first CONNECTED event afterwards reloads the
        /// folder paths.
        /// </summary>
        private bool mbDeviceWasDisconnected = false;
        /// <summary>
        /// Collects finish events by result code; Update_OnProcessingFinish reads the
        /// SYNC_INCOMPLETE_LOW_SPACE list to append its count.
        /// </summary>
        SuplementarySyncStats mSuplementarySyncStats = new SuplementarySyncStats();
        /// <summary>
        /// Free-space label colors: the first when free space is under 10 percent of free plus
        /// used, and for an unreachable FTP destination; the second otherwise. DoBranding may
        /// replace either.
        /// </summary>
        Color mFreeSpaceLabelColor1 = Color.Red;
        Color mFreeSpaceLabelColor2 = Color.Green;

        private JobInfo mJobInfo;

        // Use these delegates to keep event handler registrations consistent
        private IMessageSinkController mMessageSinkController = null;
        /// <summary>
        /// Latched true once a status change carries both the PENDING and WARNING bits; nothing in
        /// this class sets it back, so from then on every handled status change starts or stops
        /// mFinishedTimer.
        /// </summary>
        private bool mWasWaiting = false;
		/// <summary>
		/// Name of the file being processed, written on the controller thread by the begin and
		/// progress handlers and read on the UI thread by UpdateView.
		/// </summary>
		private string mCurrentFile = null;

		/// <summary>
		/// Percent for mCurrentFile; UpdateView shows it only within 1 to 100 and resets it to 0
		/// after showing 100.
		/// </summary>
		private int mCurrentFileProgress = 0;

        /// <summary>
        /// Round about method for invoking the mFinishedTimer.Start operation.
        /// Because the message sink hosts its callback events on a dedicated thread
        /// we can't invoke control methods directly, so wrap through an invocable
        /// interface like MethodInvoker. http://www.codeproject.com/cs/miscctrl/cpinvoke.asp
        /// </summary>
        private MethodInvoker mFinishTimerInvoker = null;

        /// <summary>
        /// Each handler delegate is kept so that Dispose removes the same instance it added;
        /// Dispose skips any that are still null.
        /// </summary>
        private QueueChangedEventHandler mOnPendingQueueChangedDelegate = null;
        private ProcessingEventHandler mOnProcessingBeginDelegate = null;
        private ProcessingProgressEventHandler mOnProcessingProgressDelegate = null;
        private MessageSinkControllerNotifyDestinationStatusHandler mOnNotifyDestinationStatusDelegate = null;
        private ProcessingEventHandler mOnProcessingFinishDelegate = null;
        private EngineControllerStatusChangedHandler mOnStatusChangedDelegate = null;

        /// <summary>
        /// Cached FinishEventargs running on a control thread (to avoid cross thread calls)
        /// </summary>
        private object mFinishEventArg;

        /// <summary>
        /// Cached FinishEventargs executing on dedicated message sink thread and 
        /// thus not accessible from a control thread because of VS illegal cross thread
        /// calls
        /// </summary>
        private ProcessingEventArgs mFinishProcessingEventArgs;

        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Second text line: the last-update text, a synced-file count during a full sync, or a
        /// pending-files count.
        /// </summary>
        private System.Windows.Forms.Label mFileInProgressLabel;
        /// <summary>
        /// Main status text, rebuilt on each tick by UpdateView from the controller status.
        /// </summary>
        private System.Windows.Forms.Label mStatusLabel;

		/// <summary>
		/// A timer used to tick the sync settle time, after a sync operation completes,
		/// before restoring to the waiting state. This allows the modification detector
		/// to settle out all the file system requests that were aggregated on the event
		/// handler thread and without collecting it into a single event. This is
		/// an effort to merely squelch the repeated Waiting/Syncing in-between state
		/// alternating behavior.
		/// </summary>
		private System.Windows.Forms.Timer mFinishedTimer;

        /// <summary>
        /// Timer used to drive synchronous state updates
        /// </summary>
        private System.Windows.Forms.Timer mUpdateTimer;

        /// <summary>
        /// Tell if we should show that include notification to the user...
        /// </summary>
        private bool mNotifyOnSyncFinished = true;

        /// <summary>
        /// Drive icons; clicking the left one handles user intervention or opens the error log, and
        /// Shift-clicking the right one explores the right folder.
        /// </summary>
        private System.Windows.Forms.PictureBox mLeftFolderPictureBox;
        private System.Windows.Forms.PictureBox mRightFolderPictureBox;
        private System.Windows.Forms.ToolTip mToolTip;
        /// <summary>
        /// Free-space text per side, refreshed by UpdateStatsLabel on the five-second interval, or
        /// on each call for an unreachable FTP destination.
        /// </summary>
        private System.Windows.Forms.Label mLeftFreeSpaceLabel;
        private System.Windows.Forms.Label mRightFreeSpaceLabel;

        // rounded rect group panel
        private GradientPanel gradientPanel1;
        private System.Windows.Forms.Label mErrorLabel;
        private System.Windows.Forms.Label mPlanNameLabel;
        /// <summary>
        /// Transfer arrows; UpdateProgressAnimationArrow shows the one matching the current file's
        /// side, and several status branches show or hide both.
        /// </summary>
        private PictureBox mLeftToRightTransferAnimationPictureBox;
        private PictureBox mRightToLeftTransferAnimationPictureBox;
        /// <summary>
        /// File and byte totals per side; clicking either opens its folder in the shell's explorer
        /// view.
        /// </summary>
        private LinkLabel mLeftTotalLinkLabel;
        private LinkLabel mRightTotalLinkLabel;
        private System.ComponentModel.IContainer components;

        #region Form Controls

        #endregion

        #endregion
        #region Properties
        /// <summary>
        /// Set once in the constructor from the info argument.
        /// </summary>
        public JobInfo JobInfo
        {
            get { return mJobInfo; }
        }

        /// <summary>
        /// Wrapper used for every read and write of mLastSyncTime within the class.
        /// </summary>
        private DateTime LastSyncTime
        {
            get { return mLastSyncTime; }
            set { mLastSyncTime = value; }
        }

        // Desktop Laf:
        public Color Color
        {
            // Setting Color recolors only the plan name label's text.
            get { return mPlanNameLabel.ForeColor; }
            set { mPlanNameLabel.ForeColor = value; }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// The UI culture is set before InitializeComponent so the designer resources load in that
        /// culture, and mJobInfo is assigned before SetPathLabel, which logs the job's name.
        /// InitJob then subscribes to the controller and starts the update timer.
        /// </summary>
        public JobItemPanel(MainForm2 mainForm,
			JobInfo info
            )
        {
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
			this.InitializeComponent();
			this.DoBranding();

            mStatusLabelLastTime = DateTime.Now;
            mMessageSinkController = info.Controller;
            mPlanNameLabel.Text = info.Name;
            // The plan name label is sized to its text: the measured width is truncated and 2
            // pixels added, so a name measuring 83.6 pixels gives a width of 85.
            Graphics g = mPlanNameLabel.CreateGraphics();
            SizeF s = g.MeasureString(info.Name, mPlanNameLabel.Font);
            mPlanNameLabel.Width = (int)(s.Width) + 2;
            g.Dispose();
            mJobInfo = info;
            // The three settings loaders each take the job ID as a string to find this instance's
            // settings file or rules.
            GetUNCFolderPath(info.Id.ToString());
            SetPathLabel(mJobInfo.Id.ToString());
            GetDriveType(info.Id.ToString());
            this.InitJob(info.Controller);
            mGartelixMain = mainForm;
            ResourceManager mRes = new ResourceManager(typeof(JobItemPanel));
            // Picture the designer placed in the left picture box, read through this type's
            // resources.
            mSourceImage = (Image)mRes.GetObject("mLeftFolderPictureBox.Image");

            // Status icons for the left picture box, decoded from an embedded resource; the
            // streams stay open, which Image.FromStream needs for the image's lifetime.
            mUIRImage = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("Gartelix.Client.AutoSync.Computer_48x48_Warning.png"));

            mJobHasWarningsImage = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("Gartelix.Client.AutoSync.Computer_48x48_Warning.png"));

            mJobHasErrorsImage = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("Gartelix.Client.AutoSync.Computer_48x48_Warning.png"));
         }

        /// <summary>
        /// Reads both drive types as integers from the instance settings file; a missing key yields
        /// (MDriveType)0 for that side.
        /// </summary>
        private void GetDriveType(String id)
        {
            String settingsPath = ConfigManager.Instance.PathToInstanceSettings(id);
            Settings settings = new Settings(string.Empty, settingsPath);

            mLeftDriveType = (MDriveType)settings.GetSettingInt("Instance", "LeftDriveType", 0);
            mRightDriveType = (MDriveType)settings.GetSettingInt("Instance", "RightDriveType", 0);
        }

        /// <summary>
        /// Empty strings become null here because every later use tests the UNC paths against null,
        /// not for length.
        /// </summary>
        private void GetUNCFolderPath(String id)
        {
            String settingsPath = ConfigManager.Instance.PathToInstanceSettings(id);
            Settings settings = new Settings(string.Empty, settingsPath);

            mUNCLeftFolderPath = settings.GetSettingStr("ProviderSettings", "UNCLeftDirectory", String.Empty);
            if (mUNCLeftFolderPath.Length == 0)
            {
                mUNCLeftFolderPath = null;
            }
            mUNCRightFolderPath = settings.GetSettingStr("ProviderSettings", "UNCRightDirectory", String.Empty);
            if (mUNCRightFolderPath.Length == 0)
            {
                mUNCRightFolderPath = null;
            }
        }

        /// <summary>
        /// Reloads the processing rules, keeps those belonging to this instance and takes the left
        /// and right folder paths from the two rules with fixed IDs, setting the tooltips of each
        /// side's picture box and link label. Any other rule is logged as unknown. Runs from the
        /// constructor and again on the UI thread after a destination reconnects.
        /// </summary>
        private void SetPathLabel(String instanceID)
        {
            ProcessingRulesHelper.ClearFilteredRuleCache();
            ProcessingRulesManager.Instance.LoadRules();
            ProcessingRules rules = 
                ProcessingRulesHelper.FilterByProviderID(ProcessingRulesManager.Instance.Rules,
                instanceID, true);

            DBG.INFO(String.Format("Set Path - JobName: {0} - JobId: {1}", mJobInfo.Name, instanceID.ToUpper()));
            
            foreach (ProcessingRules.ProcessingRuleRow rule in rules.ProcessingRule)
            {
                // String.Compare here is case-sensitive, so a rule ID stored in another letter
                // case falls through to the unknown-rule log.
                if (String.Compare(rule.ID, "469CBA5B-2410-4582-8E72-CBAC8269483E") == 0)
                {
                    mLeftFolderPath = ProcessingRulesHelper.GetLiteralPathForRow(rule);
                    mToolTip.SetToolTip(this.mLeftFolderPictureBox, mLeftFolderPath);
                    mToolTip.SetToolTip(this.mLeftTotalLinkLabel, mLeftFolderPath);

                    DBG.INFO(String.Format("Left Folder: {0}", mLeftFolderPath));
                   
                } else if (String.Compare(rule.ID, "8149A463-37C3-40A0-9A97-4C0803913CAC") == 0)
                {
                    mRightFolderPath = ProcessingRulesHelper.GetLiteralPathForRow(rule);
                    mToolTip.SetToolTip(this.mRightFolderPictureBox, mRightFolderPath);
                    mToolTip.SetToolTip(this.mRightTotalLinkLabel, mRightFolderPath);

                    DBG.INFO(String.Format("Right Folder: {0}", mRightFolderPath));
                } else
                {
                    DBG.ERROR("Unknow rule: " + rule.ID.ToString());
                }

                // With no matching rules the loop body never runs, so the tooltip stays inactive
                // and both paths keep their earlier values.
                mToolTip.Active = true;
            }
        }

        #endregion
        #region Protected Methods
        /// <summary>
        /// Clean up any resources being used
        /// </summary>
        protected override void Dispose( bool disposing )
		{
            // The IsDisposed guard makes a second Dispose call do nothing. Managed cleanup saves
            // the last sync time, stops both timers, disposes the components and removes the
            // controller handlers; base.Dispose runs in the finally block even if that cleanup
            // throws, and its own exception is only logged.
            if (!this.IsDisposed)
            {
                try
                {
                    // On parent's WM_DESTROY
                    if (disposing)
                    {
                        // Writes LastSyncTime even when it is still DateTime.MinValue, that is,
                        // when no time was loaded and no sync finished.
                        SaveLastUpdateTime();
                        if (mUpdateTimer != null)
                        {
                            mUpdateTimer.Stop();
                        }
                        if (mFinishedTimer != null)
                        {
                            mFinishedTimer.Stop();
                        }
                        if (components != null)
                        {
                            components.Dispose();
                        }
                        // Removing the handlers stops the controller from calling back into this
                        // panel; a failure while removing them is only logged.
                        if (mMessageSinkController != null)
                        {
                            try
                            {
                                if (mOnPendingQueueChangedDelegate != null) { mMessageSinkController.OnPendingQueueChanged -= mOnPendingQueueChangedDelegate; }
                                if (mOnProcessingBeginDelegate != null) { mMessageSinkController.OnProcessingBegin -= mOnProcessingBeginDelegate; }
                                if (mOnProcessingProgressDelegate != null) { mMessageSinkController.OnProcessingProgress -= mOnProcessingProgressDelegate; }
                                if (mOnProcessingFinishDelegate != null) { mMessageSinkController.OnProcessingFinish -= mOnProcessingFinishDelegate; }
                                if (mOnStatusChangedDelegate != null) { mMessageSinkController.OnStatusChanged -= mOnStatusChangedDelegate; }
                                if (mOnNotifyDestinationStatusDelegate != null) { mMessageSinkController.OnNotifyDestinationStatus -= mOnNotifyDestinationStatusDelegate; }
                            }
                            catch (Exception e)
                            {
                                DBG.WARNING("Benign error disposing delegates: " + e.ToString());
                            }
                        }
                    }
                }
                finally
                {
                    try
                    {
                        base.Dispose(disposing);
                    }
                    catch (Exception e)
                    {
                        DBG.ERROR(e.ToString());
                    }
                }
            }
		}
        #endregion
        #region Windows Form Designer Generated Code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JobItemPanel));
            this.mLeftFolderPictureBox = new System.Windows.Forms.PictureBox();
            this.mRightFolderPictureBox = new System.Windows.Forms.PictureBox();
            this.mStatusLabel = new System.Windows.Forms.Label();
            this.mFileInProgressLabel = new System.Windows.Forms.Label();
            this.mUpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.mFinishedTimer = new System.Windows.Forms.Timer(this.components);
            this.mToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.mRightFreeSpaceLabel = new System.Windows.Forms.Label();
            this.mLeftFreeSpaceLabel = new System.Windows.Forms.Label();
            this.mRightToLeftTransferAnimationPictureBox = new System.Windows.Forms.PictureBox();
            this.mLeftToRightTransferAnimationPictureBox = new System.Windows.Forms.PictureBox();
            this.mLeftTotalLinkLabel = new System.Windows.Forms.LinkLabel();
            this.mRightTotalLinkLabel = new System.Windows.Forms.LinkLabel();
            this.gradientPanel1 = new Galvilix.DataClad.UI.GradientPanel();
            this.mPlanNameLabel = new System.Windows.Forms.Label();
            this.mErrorLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.mLeftFolderPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mRightFolderPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mRightToLeftTransferAnimationPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mLeftToRightTransferAnimationPictureBox)).BeginInit();
            this.gradientPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mLeftFolderPictureBox
            // 
            resources.ApplyResources(this.mLeftFolderPictureBox, "mLeftFolderPictureBox");
            this.mLeftFolderPictureBox.Name = "mLeftFolderPictureBox";
            this.mLeftFolderPictureBox.TabStop = false;
            this.mLeftFolderPictureBox.Click += new System.EventHandler(this.mLeftFolderPictureBox_Click);
            // 
            // mRightFolderPictureBox
            // 
            resources.ApplyResources(this.mRightFolderPictureBox, "mRightFolderPictureBox");
            this.mRightFolderPictureBox.Name = "mRightFolderPictureBox";
            this.mRightFolderPictureBox.TabStop = false;
            this.mRightFolderPictureBox.Click += new System.EventHandler(this.mRightFolderPictureBox_Click);
            // 
            // mStatusLabel
            // 
            resources.ApplyResources(this.mStatusLabel, "mStatusLabel");
            this.mStatusLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.mStatusLabel.Name = "mStatusLabel";
            // 
            // mFileInProgressLabel
            // 
            resources.ApplyResources(this.mFileInProgressLabel, "mFileInProgressLabel");
            this.mFileInProgressLabel.Name = "mFileInProgressLabel";
            // 
            // mUpdateTimer
            // 
            this.mUpdateTimer.Tick += new System.EventHandler(this.mUpdateTimer_Tick);
            // 
            // mRightFreeSpaceLabel
            // 
            resources.ApplyResources(this.mRightFreeSpaceLabel, "mRightFreeSpaceLabel");
            this.mRightFreeSpaceLabel.ForeColor = System.Drawing.Color.DimGray;
            this.mRightFreeSpaceLabel.Name = "mRightFreeSpaceLabel";
            // 
            // mLeftFreeSpaceLabel
            // 
            resources.ApplyResources(this.mLeftFreeSpaceLabel, "mLeftFreeSpaceLabel");
            this.mLeftFreeSpaceLabel.ForeColor = System.Drawing.Color.DimGray;
            this.mLeftFreeSpaceLabel.Name = "mLeftFreeSpaceLabel";
            // 
            // mRightToLeftTransferAnimationPictureBox
            // 
            resources.ApplyResources(this.mRightToLeftTransferAnimationPictureBox, "mRightToLeftTransferAnimationPictureBox");
            this.mRightToLeftTransferAnimationPictureBox.Name = "mRightToLeftTransferAnimationPictureBox";
            this.mRightToLeftTransferAnimationPictureBox.TabStop = false;
            // 
            // mLeftToRightTransferAnimationPictureBox
            // 
            resources.ApplyResources(this.mLeftToRightTransferAnimationPictureBox, "mLeftToRightTransferAnimationPictureBox");
            this.mLeftToRightTransferAnimationPictureBox.Name = "mLeftToRightTransferAnimationPictureBox";
            this.mLeftToRightTransferAnimationPictureBox.TabStop = false;
            // 
            // mLeftTotalLinkLabel
            // 
            resources.ApplyResources(this.mLeftTotalLinkLabel, "mLeftTotalLinkLabel");
            this.mLeftTotalLinkLabel.LinkColor = System.Drawing.Color.DimGray;
            this.mLeftTotalLinkLabel.Name = "mLeftTotalLinkLabel";
            this.mLeftTotalLinkLabel.TabStop = true;
            this.mLeftTotalLinkLabel.UseCompatibleTextRendering = true;
            this.mLeftTotalLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mLeftTotalLinkLabel_LinkClicked);
            // 
            // mRightTotalLinkLabel
            // 
            resources.ApplyResources(this.mRightTotalLinkLabel, "mRightTotalLinkLabel");
            this.mRightTotalLinkLabel.LinkColor = System.Drawing.Color.Gray;
            this.mRightTotalLinkLabel.Name = "mRightTotalLinkLabel";
            this.mRightTotalLinkLabel.TabStop = true;
            this.mRightTotalLinkLabel.UseCompatibleTextRendering = true;
            this.mRightTotalLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mRightTotalLinkLabel_LinkClicked);
            // 
            // gradientPanel1
            // 
            this.gradientPanel1.Color1 = System.Drawing.Color.DarkGray;
            this.gradientPanel1.Color2 = System.Drawing.Color.White;
            this.gradientPanel1.Controls.Add(this.mPlanNameLabel);
            this.gradientPanel1.Controls.Add(this.mErrorLabel);
            resources.ApplyResources(this.gradientPanel1, "gradientPanel1");
            this.gradientPanel1.Name = "gradientPanel1";
            this.gradientPanel1.Enter += new System.EventHandler(this.gradientPanel1_Enter);
            // 
            // mPlanNameLabel
            // 
            this.mPlanNameLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.mPlanNameLabel, "mPlanNameLabel");
            this.mPlanNameLabel.ForeColor = System.Drawing.Color.White;
            this.mPlanNameLabel.Name = "mPlanNameLabel";
            this.mPlanNameLabel.UseMnemonic = false;
            this.mPlanNameLabel.Click += new System.EventHandler(this.mPlanNameLabel_Click);
            // 
            // mErrorLabel
            // 
            this.mErrorLabel.ForeColor = System.Drawing.Color.Red;
            resources.ApplyResources(this.mErrorLabel, "mErrorLabel");
            this.mErrorLabel.Name = "mErrorLabel";
            // 
            // JobItemPanel
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.mRightTotalLinkLabel);
            this.Controls.Add(this.mLeftTotalLinkLabel);
            this.Controls.Add(this.mLeftToRightTransferAnimationPictureBox);
            this.Controls.Add(this.gradientPanel1);
            this.Controls.Add(this.mRightToLeftTransferAnimationPictureBox);
            this.Controls.Add(this.mLeftFreeSpaceLabel);
            this.Controls.Add(this.mRightFreeSpaceLabel);
            this.Controls.Add(this.mFileInProgressLabel);
            this.Controls.Add(this.mStatusLabel);
            this.Controls.Add(this.mRightFolderPictureBox);
            this.Controls.Add(this.mLeftFolderPictureBox);
            resources.ApplyResources(this, "$this");
            this.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.Name = "JobItemPanel";
            this.Load += new System.EventHandler(this.JobItemPanel_Load);
            ((System.ComponentModel.ISupportInitialize)(this.mLeftFolderPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mRightFolderPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mRightToLeftTransferAnimationPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mLeftToRightTransferAnimationPictureBox)).EndInit();
            this.gradientPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
		}
        #endregion

        #region Branding

        /// <summary>
        /// Applies branding overrides; Color.Empty from GetColor means no override, and the
        /// designer value stays. List text colors are applied only together with a list background,
        /// and the plan name color only when the first gradient color is set, even if the second is
        /// empty.
        /// </summary>
        private void DoBranding()
        {
            Branding b = Branding.Instance;

            b.SetFont(this);

            // Bacground
            Color color = b.GetColor(Branding.ColorType.ListBackground);
            if (color != Color.Empty)
            {
                this.BackColor = color;
                b.SetTextColor(mStatusLabel, Branding.ColorType.ListText);
                b.SetTextColor(mLeftTotalLinkLabel, Branding.ColorType.ListText);
                b.SetTextColor(mRightTotalLinkLabel, Branding.ColorType.ListText);
                b.SetTextColor(mFileInProgressLabel, Branding.ColorType.ListText);
            }

            // Gradient panel
            Color color1 = b.GetColor(Branding.ColorType.PlanNameGradient1);
            Color color2 = b.GetColor(Branding.ColorType.PlanNameGradient2);

            if (color1 != Color.Empty)
            {
                SetGradientColor(gradientPanel1, color1, color2);
                b.SetTextColor(mPlanNameLabel, Branding.ColorType.PlanNameText);
            }

            // Transfer icons
            b.SetImage(mLeftToRightTransferAnimationPictureBox, Branding.ImageType.TransferIconLeft);
            // Transfer icons are handed to Branding without an emptiness check, unlike the colors.
            b.SetImage(mRightToLeftTransferAnimationPictureBox, Branding.ImageType.TransferIconRight);

            // Warning and normal colors replace the free-space label defaults independently of
            // each other.
            color1 = b.GetColor(Branding.ColorType.WarningColor);
            if (color1 != Color.Empty) { mFreeSpaceLabelColor1 = color1; }
            color2 = b.GetColor(Branding.ColorType.NormalColor);
            if (color2 != Color.Empty) { mFreeSpaceLabelColor2 = color2; }

            // Set the color for the total count labels
            Color totalLableColor = b.GetColor(Branding.ColorType.FileSummaryTextColor);
            if (totalLableColor != Color.Empty)
            {
                // Both total links share one link color.
                mLeftTotalLinkLabel.LinkColor = mRightTotalLinkLabel.LinkColor = totalLableColor;
            }
        }

        /// <summary>
        /// Removes the panel's background image before setting its two gradient colors.
        /// </summary>
        private void SetGradientColor(GradientPanel p, Color color1, Color color2)
        {
            p.BackgroundImage = null;
            p.Color1 = color1;
            p.Color2 = color2;
        }
        #endregion
        /// <summary>
        /// Restores the last sync time, resolves drive icons, then fills totals and free space once
        /// before the first timer tick. FDA_DRIVE sides first try a cached per-drive image from the
        /// image cache file, passing false for the connected image and true for the disconnected
        /// one, and fall back to the generic image for the drive type; other sides use the generic
        /// images directly.
        /// </summary>
        private void JobItemPanel_Load(object sender, System.EventArgs e)
        {
            // Load the last update time (save on the provider machine)
            GetLastUpdateTime();
            // The provider config must contain "InstanceID"; if it is absent the ToString call
            // throws and the rest of Load does not run.
            Hashtable hash = mJobInfo.Controller.GetProvider().GetConfig();
            mLeftDriveID = hash["InstanceID"].ToString() + "-left";
            mRightDriveID = hash["InstanceID"].ToString() + "-right";
            // The cache file sits in a config folder beside the executing assembly, as in
            // <assembly dir>\config\ImageCacheSettings.xml.
            string imageCacheFilename = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\config\\ImageCacheSettings.xml";
            if (mLeftDriveType == MDriveType.FDA_DRIVE)
            {
                mLeftImageOn = null;
                mLeftImageOn = DriveImageHelper.Instance.GetEmbeddedImageFromCache(imageCacheFilename, mLeftDriveID, false);
                if (mLeftImageOn == null)
                {
                    mLeftImageOn = DriveImageHelper.Instance.GetImage(mLeftDriveType, true);
                }
                mLeftImageOff = null;
                mLeftImageOff = DriveImageHelper.Instance.GetEmbeddedImageFromCache(imageCacheFilename, mLeftDriveID, true);
                if (mLeftImageOff == null)
                {
                    mLeftImageOff = DriveImageHelper.Instance.GetImage(mLeftDriveType, false);
                }
            }
            else
            {
                mLeftImageOn = DriveImageHelper.Instance.GetImage(mLeftDriveType, true);
                mLeftImageOff = DriveImageHelper.Instance.GetImage(mLeftDriveType, false);
            }
            if (mRightDriveType == MDriveType.FDA_DRIVE)
            {
                mRightImageOn = null;
                mRightImageOn = DriveImageHelper.Instance.GetEmbeddedImageFromCache(imageCacheFilename, mRightDriveID, false);
                if (mRightImageOn == null)
                {
                    mRightImageOn = DriveImageHelper.Instance.GetImage(mRightDriveType, true);
                }
                mRightImageOff = null;
                mRightImageOff = DriveImageHelper.Instance.GetEmbeddedImageFromCache(imageCacheFilename, mRightDriveID, true);
                if (mRightImageOff == null)
                {
                    mRightImageOff = DriveImageHelper.Instance.GetImage(mRightDriveType, false);
                }
            }
            else
            {
                mRightImageOn = DriveImageHelper.Instance.GetImage(mRightDriveType, true);
                mRightImageOff = DriveImageHelper.Instance.GetImage(mRightDriveType, false);

            }
            
            // InitStatsLabel runs first so the totals are seeded, or the tally walk started,
            // before UpdateStatsLabel formats them.
            InitStatsLabel();
            UpdateStatsLabel();
        }

        /// <summary>
        /// Seeds both sides' totals from the controller when it reports a positive backed up count;
        /// otherwise starts the disk walk. Either way the last-update text is shown. Does nothing
        /// without a controller.
        /// </summary>
        private void InitStatsLabel()
        {
            if (mMessageSinkController != null)
            {
                long count = mMessageSinkController.GetBackedUpCount();
                ulong space = mMessageSinkController.GetUsedSpace();
                // Both sides get the same figures; a count of 120 with 3 GB used shows 120 files
                // and 3 GB on the left and the right.
                if (count > 0)
                {
                    mLeftTotal.TotalFiles = count;
                    mLeftTotal.TotalBytes = (long)space;
					mRightTotal.TotalFiles = count;
					mRightTotal.TotalBytes = (long)space;
                }
                else
                {
                    // run the tally threads, keep the count up to date on the second thread.
                    DoTally();
                }
                // The text loaded by GetLastUpdateTime appears before any sync finishes; it is
                // null if nothing was stored.
                mFileInProgressLabel.Text = mLastUpdateText;
            }

        }

        /// <summary>
        /// Creates a new pair of walker threads on each call and starts both.
        /// </summary>
        private void DoTally()
        {
            this.mLeftTallyThread = new Thread(new ThreadStart(this.LeftTallyThread));
            this.mRightTallyThread = new Thread(new ThreadStart(this.RighTallyThread));
            // background threads, so a tally still walking the disk does not keep the program alive on exit
            this.mLeftTallyThread.IsBackground = true;
            this.mRightTallyThread.IsBackground = true;

            // if tally threads haven't been started yet, start them now
            if (mLeftTallyThread.ThreadState == System.Threading.ThreadState.Unstarted)
            {
                mLeftTallyThread.Start();
            }

            if (mRightTallyThread.ThreadState == System.Threading.ThreadState.Unstarted)
            {
                mRightTallyThread.Start();
            }
        }

        /// <summary>
        /// For a dedicated drive with a UNC path the walk uses the UNC path, otherwise the literal
        /// rule path; a null path leaves an empty tally. The result replaces mLeftTotal as a whole,
        /// and the console line uses the same format as the total link label.
        /// </summary>
        private void LeftTallyThread()
        {
            if (mLeftDriveType == MDriveType.DEDICATED_DRIVE && mUNCLeftFolderPath != null)
            {
				mLeftTotal = GetTallyInfo(mUNCLeftFolderPath);
            }
            else
            {
                mLeftTotal = GetTallyInfo(mLeftFolderPath);
            }
			Console.WriteLine("Left Tally: " + String.Format(resourcesFormStrings.GetString("TotalFiles.Text"), mLeftTotal.TotalFiles, Formatter.Instance.BytesToKBMBGB((ulong)mLeftTotal.TotalBytes)));
        }

        /// <summary>
        /// Right-side counterpart of LeftTallyThread, with the same path choice and the same
        /// replacement of the total.
        /// </summary>
        private void RighTallyThread()
        {
            if (mRightDriveType == MDriveType.DEDICATED_DRIVE && mUNCRightFolderPath != null)
            {
                mRightTotal = GetTallyInfo(mUNCRightFolderPath);
            }
            else
            {
                mRightTotal = GetTallyInfo(mRightFolderPath);
            }

			Console.WriteLine("right Tally: " + String.Format(resourcesFormStrings.GetString("TotalFiles.Text"), mRightTotal.TotalFiles, Formatter.Instance.BytesToKBMBGB((ulong)mRightTotal.TotalBytes)));
        }

        /// <summary>
        /// Sets the left and right tallies to the backed up file count and used space
        /// reported by the MessageSinkController.
        /// </summary>
        private void UpdateTallyLabel()
        {
            // UpdateView calls this after UpdateStatsLabel on every tick, so the totals it formats
            // next time start from the controller's figures.
            int totalCount = 0;
            long totalBytes = 0;
            if (mMessageSinkController != null)
            {
                totalCount = mMessageSinkController.GetBackedUpCount();
                totalBytes = (long)mMessageSinkController.GetUsedSpace();

                mLeftTotal.TotalFiles = totalCount;
                mLeftTotal.TotalBytes = totalBytes;
                mRightTotal.TotalFiles = totalCount;
                mRightTotal.TotalBytes = totalBytes;
            }
        }

        /// <summary>
        /// Binds the panel to a controller: subscribes the five event handlers, keeping each
        /// delegate for Dispose, builds the invoker that starts mFinishedTimer on the UI thread and
        /// starts the update timer. Throws ObjectDisposedException once the panel is disposed. The
        /// constructor calls it once.
        /// </summary>
        public void InitJob(IMessageSinkController controller)
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }

            // Set up our message handlers
            this.mMessageSinkController = controller;
            IProvider provider = mMessageSinkController.GetProvider();

            // A missing provider is only logged; the subscriptions below still happen.
            if (provider == null)
            {
                DBG.ERROR("Failed to load provider from controller");
            }
            else
            {
                Stream str = provider.GetImageStream();
                Image jobIcon = null;
                if (str != null)
                {
                    jobIcon = Image.FromStream(str);
                    jobIcon.Dispose();
                    str.Dispose();
                }
            }

            this.mOnProcessingBeginDelegate = new ProcessingEventHandler(this.mMessageSinkController_OnProcessingBegin);
            mMessageSinkController.OnProcessingBegin += this.mOnProcessingBeginDelegate;

            this.mOnProcessingProgressDelegate = new ProcessingProgressEventHandler(this.mMessageSinkController_OnProcessingProgress);
            mMessageSinkController.OnProcessingProgress += this.mOnProcessingProgressDelegate;

            this.mOnStatusChangedDelegate = new EngineControllerStatusChangedHandler(this.mMessageSinkController_OnStatusChanged);
            mMessageSinkController.OnStatusChanged += this.mOnStatusChangedDelegate;

            // handled destination folder connection status
            this.mOnNotifyDestinationStatusDelegate = new MessageSinkControllerNotifyDestinationStatusHandler(
                this.mMessageSinkController_OnNotifyDestinationStatus);
            this.mMessageSinkController.OnNotifyDestinationStatus += this.mOnNotifyDestinationStatusDelegate;

            mOnProcessingFinishDelegate = new ProcessingEventHandler(this.mMessageSinkController_OnProcessingFinish);
            mMessageSinkController.OnProcessingFinish += this.mOnProcessingFinishDelegate;

            // Now we can handle the invoke operation wait timer
            mFinishTimerInvoker = new MethodInvoker(this.StartTimer);

            // kick off the update timer
            mUpdateTimer.Start();
        }

        /// <summary>
        /// Reached through mFinishTimerInvoker with BeginInvoke, since the status handler that asks
        /// for it runs on the controller thread.
        /// </summary>
        private void StartTimer()
        {
            mFinishedTimer.Enabled = true;
            mFinishedTimer.Start();
        }

        /// <summary>
        /// Gates the status-change handling that drives mFinishedTimer; both accessors throw once
        /// the panel is disposed, including when read from the controller thread.
        /// </summary>
        public bool NotifyOnSyncFinished
        {
            get
            {
                if (this.IsDisposed)
                {
                    throw new ObjectDisposedException("Object Disposed");
                }

                return mNotifyOnSyncFinished;
            }
            set
            {
                if (this.IsDisposed)
                {
                    throw new ObjectDisposedException("Object Disposed");
                }

                mNotifyOnSyncFinished = value;
            }

        }

        /// <summary>
        /// Throws once disposed. Callers here cast the result to ProxyMessageSinkController, so on
        /// those paths the controller passed to InitJob must be of that type or the cast throws.
        /// </summary>
        public IMessageSinkController MessageSinkController
        {
            get
            {
                if (this.IsDisposed)
                {
                    throw new ObjectDisposedException("Object Disposed");
                }

                return this.mMessageSinkController;
            }
        }

        // handle the OnProcessingBegin event from the sync engine for both drives
        private void mMessageSinkController_OnProcessingBegin(object sender, ProcessingEventArgs args)
        {
            // A FileCopySyncInfo attachment of type SYNC_FULL marks a full sync and records its
            // start for the idle check in CheckSyncFullFlag; other attachments, or none, only
            // update the current file.
            Object obj = args.GetAttachObject();
            if (obj != null && obj is Galvilix.DataClad.Utility.FileCopySyncInfo)
            {
                Galvilix.DataClad.Utility.FileCopySyncInfo info = (Galvilix.DataClad.Utility.FileCopySyncInfo)args.GetAttachObject();
                if (info.SyncType == Galvilix.DataClad.Utility.FileCopySyncInfo.FCS_SyncTypes.SYNC_FULL)
                {
                    DBG.INFO("Starting full sync for " + mJobInfo.Name.ToString());
                    bFullSyncRunning = true;
                    mFullSyncStart = DateTime.Now;
                }
            }

            // Stored for UpdateView, since this handler runs on the controller thread and does not
            // touch the labels.
            mCurrentFile = args.File;
        }

        /// <summary>
        /// Tracks destination connectivity: DISCONNECTED clears mbDeviceIsConnected and remembers
        /// the drop, CONNECTED sets it again and, only after a drop, queues a path reload. Any
        /// other state is ignored. BeginInvoke needs the panel's window handle to exist, or it
        /// throws InvalidOperationException.
        /// </summary>
        private void mMessageSinkController_OnNotifyDestinationStatus(object sender, NotifyDestinationStatusEventArgs e)
        {
            switch (e.Status)
            {
                case NotifyDestinationStatusEventArgs.State.DISCONNECTED:
                    mbDeviceIsConnected = false;
                    mbDeviceWasDisconnected = true;
                    break;
                case NotifyDestinationStatusEventArgs.State.CONNECTED:
                    if (mbDeviceWasDisconnected)
                    {
                        // Reloads folder paths on reconnect because the drive may come back with a
                        // different root. This event arrives on the message sink thread, so the
                        // tooltips are set on the UI thread.
                        this.BeginInvoke(new MethodInvoker(delegate { this.SetPathLabel(mJobInfo.Id.ToString()); }));
                        mbDeviceWasDisconnected = false;
                    }

                    mbDeviceIsConnected = true;

                    break;
            }
        }

        private void mMessageSinkController_OnProcessingFinish(object sender, ProcessingEventArgs args)
        {
            // Update the supplementary sync stats
            try
            {
                // A failure while updating the supplementary stats is swallowed, so the UI update
                // below is still queued.
                mSuplementarySyncStats.UpdateStats(args);
            }
            catch (Exception)
            {
            }

            object finishArg = args.GetAttachObject();
            // This handler runs on the message sink thread, so the UI work is marshalled with
            // BeginInvoke. Each queued update puts its own attachment in mFinishEventArg as it
            // runs, so a second finish event cannot overwrite the first one's.
            this.BeginInvoke(new MethodInvoker(delegate { mFinishEventArg = finishArg; Update_OnProcessingFinish(); }));
        }

        /// <summary>
        /// Runs on the UI thread for every finish event. A SYNC_FULL FileCopySyncInfo ends the full
        /// sync: the watcher is re-enabled, the last-update text and totals refreshed, the synced
        /// counter reset and any SyncPairStats kept. A finish without attachment updates the text
        /// and counter only when no full sync runs; any other attachment only moves LastSyncTime.
        /// </summary>
        private void Update_OnProcessingFinish()
        {
            // Set for every finish, whatever the attachment, so the time saved on Dispose is that
            // of the most recent finish event.
            LastSyncTime = DateTime.Now;
            if (mFinishEventArg != null)
            {
                if (mFinishEventArg is FileCopySyncInfo)
                {
                    FileCopySyncInfo info = (FileCopySyncInfo)mFinishEventArg;
                    if (info.SyncType == FileCopySyncInfo.FCS_SyncTypes.SYNC_FULL)
                    {
                        AutoSyncShell.Instance.Facade.EnableWatcher(mJobInfo.Id, true);
                        bFullSyncRunning = false;
                        // "G" gives the culture's short date followed by its long time pattern.
                        mLastUpdateText = String.Format(resourcesFormStrings.GetString("LastSyncTime.Text"), LastSyncTime.ToString("G", ci));

                        this.UpdateTallyLabel();                // update the counter label

                        mSyncedFileCounter = 0;
                        DBG.INFO("Completed full sync for " + mJobInfo.Name.ToString());

                        Object attachment = info.GetAttachObject();
                        if (attachment != null && attachment is SyncPairStats)
                        {
                            mStats = (SyncPairStats)attachment;
                        }
                    }
                }
            }
            else            // no args
            {
                if (!bFullSyncRunning)
                {
                    mLastUpdateText = String.Format(resourcesFormStrings.GetString("LastSyncTime.Text"), LastSyncTime.ToString("G", ci));
                    mSyncedFileCounter++;
                }
            }
            // Show the sync incomplete message, if any...
            List<ProcessingEventArgs> ev = mSuplementarySyncStats[ResultCode.SYNC_INCOMPLETE_LOW_SPACE];
            // The indexer result may be null; a non-empty list appends a second line with its
            // count, so three low-space events give the SyncIncompleteLowSpace text formatted with
            // 3.
            if (ev != null && ev.Count > 0)
            {
                mLastUpdateText += "\r\n" + String.Format(resourcesFormStrings.GetString("SyncIncompleteLowSpace.Text"), ev.Count);
            }
        }

        /// <summary>
        /// Adds one file to the totals. During a full sync a file counts only toward the side whose
        /// folder path is a case-insensitive prefix of it; otherwise it counts on both sides. With
        /// left folder D:\Docs, file d:\docs\a.txt of 1200 bytes adds 1 file and 1200 bytes on the
        /// left only. FileInfo.Length throws if the file no longer exists, and a null folder path
        /// throws during a full sync.
        /// </summary>
        private void UpdateTallyInfo(string file)
        {
            if (file != null)
            {
                FileInfo f = new FileInfo(file);
                if (bFullSyncRunning)
                {
                    if (file.ToLower().StartsWith(mLeftFolderPath.ToLower()))
                    {
                        mLeftTotal.TotalBytes += f.Length;
                        mLeftTotal.TotalFiles += 1;
                    }
                }
                else
                {
                    mLeftTotal.TotalBytes += f.Length;
                    mLeftTotal.TotalFiles += 1;
                }

                if (bFullSyncRunning)
                {
                    if (file.ToLower().StartsWith(mRightFolderPath.ToLower()))
                    {
                        mRightTotal.TotalBytes += f.Length;
                        mRightTotal.TotalFiles++;
                    }
                }
                else
                {
                    mRightTotal.TotalBytes += f.Length;
                    mRightTotal.TotalFiles++;
                }
            }
        }

        /// <summary>
        /// During a full sync with a positive counter, shows the synced count with "File" for 1 and
        /// "Files" for more, and raises each side's total to at least that count; a counter of 5
        /// over a left total of 3 makes it 5.
        /// </summary>
        private void UpdateSyncedFile()
        {
            if (bFullSyncRunning)
            {
                if (mSyncedFileCounter > 0)
                {
                    mFileInProgressLabel.Text = String.Format(resourcesFormStrings.GetString("Synched.Text"), mSyncedFileCounter, mSyncedFileCounter > 1 ? resourcesFormStrings.GetString("Files.Text") : resourcesFormStrings.GetString("File.Text"));
                    if (mSyncedFileCounter > mLeftTotal.TotalFiles) { mLeftTotal.TotalFiles = mSyncedFileCounter; }
                    if (mSyncedFileCounter > mRightTotal.TotalFiles) { mRightTotal.TotalFiles = mSyncedFileCounter; }
                }
            }
        }

        /// <summary>
        /// Rewrites each side's total link text on every call and its free-space label only after
        /// mStatusLabelInterval. The left side uses the literal path if it exists, else a dedicated
        /// drive's UNC path; the right side asks the controller for FTP destinations, else tries
        /// the literal then the UNC path. A side matching none of these is left unchanged.
        /// </summary>
        private void UpdateStatsLabel()
        {
            // check the time the stats label is reset
            DateTime currTime = DateTime.Now;
            // The span is computed once, so resetting mStatusLabelLastTime in the left block does
            // not stop the right block refreshing in the same call.
            TimeSpan span = currTime.Subtract(mStatusLabelLastTime);

            // Get the sink controller base file and byte counts
            int backedUpCount = mMessageSinkController.GetBackedUpCount();
            long usedSpace = (long)mMessageSinkController.GetUsedSpace();

            if (Directory.Exists(mLeftFolderPath))
            {
                // A controller count of 80 against a tally of 95 files shows 95; 2 GB used against
                // a tally of 1.5 GB shows 2 GB.
                long totalFileCount = backedUpCount > mLeftTotal.TotalFiles ? backedUpCount : mLeftTotal.TotalFiles;
                long totalSize = usedSpace > mLeftTotal.TotalBytes ? usedSpace : mLeftTotal.TotalBytes;

                this.mLeftTotalLinkLabel.Text = String.Format(resourcesFormStrings.GetString("TotalFiles.Text"), totalFileCount, Formatter.Instance.BytesToKBMBGB((ulong)totalSize));

                if (span > mStatusLabelInterval)
                {
                    long space = (long)this.DoGetAvailableSpace(mLeftFolderPath, mLeftDriveType);
                    // Free share in percent of free plus used, truncated: 5 GB free with 60 GB
                    // used gives 100*5/65 = 7.69, so 7, which picks the first color at the end of
                    // this block.
                    int percentage = (int)(100f * space / (space + usedSpace));

                    // Thresholds come from the SpaceWarningLimit and SpaceDenyLimit app settings,
                    // compared with the free byte count. Above the warning limit only the free
                    // amount shows, between the limits a low-space warning is appended, and at or
                    // below the deny limit only the deny text shows. A missing setting makes
                    // long.Parse throw, which UpdateView's catch logs.
                    if (space > long.Parse(ConfigurationManager.AppSettings["SpaceWarningLimit"]))
                    {
                        this.mLeftFreeSpaceLabel.Text = String.Format(resourcesFormStrings.GetString("Free.Text"), Formatter.Instance.BytesToKBMBGB((ulong)space));
                    }
                    else if (space > long.Parse(ConfigurationManager.AppSettings["SpaceDenyLimit"]) && space <= long.Parse(ConfigurationManager.AppSettings["SpaceWarningLimit"]))
                    {
						this.mLeftFreeSpaceLabel.Text = String.Format(resourcesFormStrings.GetString("Free.Text"), Formatter.Instance.BytesToKBMBGB((ulong)space)) + resourcesFormStrings.GetString("LowDiskSpaceWarning.Text");
                    }
                    else
                    {
                        this.mLeftFreeSpaceLabel.Text = resourcesFormStrings.GetString("LowDiskSpaceDeny.Text");
                    }

                    // Resetting here restarts the five-second wait before the next free-space
                    // refresh.
                    mStatusLabelLastTime = currTime;

                    Color color = percentage < 10 ? mFreeSpaceLabelColor1 : mFreeSpaceLabelColor2;
                    this.mLeftFreeSpaceLabel.ForeColor = color;
                }
            }
            else if (this.mLeftDriveType == MDriveType.DEDICATED_DRIVE && mUNCLeftFolderPath != null && Directory.Exists(mUNCLeftFolderPath))
            {
                // Same computation as the literal-path block, against the UNC path of a dedicated
                // drive.
                long totalFileCount = backedUpCount > mLeftTotal.TotalFiles ? backedUpCount : mLeftTotal.TotalFiles;
                long totalSize = usedSpace > mLeftTotal.TotalBytes ? usedSpace : mLeftTotal.TotalBytes;

                this.mLeftTotalLinkLabel.Text = String.Format(resourcesFormStrings.GetString("TotalFiles.Text"), totalFileCount, Formatter.Instance.BytesToKBMBGB((ulong)totalSize));

                if (span > mStatusLabelInterval)
                {
                    long space = (long)this.DoGetAvailableSpace(mUNCLeftFolderPath, mLeftDriveType);
                    int percentage = (int)(100f * space / (space + usedSpace));

                    if (space > long.Parse(ConfigurationManager.AppSettings["SpaceWarningLimit"]))
                    {
                        this.mLeftFreeSpaceLabel.Text = String.Format(resourcesFormStrings.GetString("Free.Text"), Formatter.Instance.BytesToKBMBGB((ulong)space));
                    }
                    else if (space > long.Parse(ConfigurationManager.AppSettings["SpaceDenyLimit"]) && space <= long.Parse(ConfigurationManager.AppSettings["SpaceWarningLimit"]))
                    {
                        this.mLeftFreeSpaceLabel.Text = String.Format(resourcesFormStrings.GetString("Free.Text"), Formatter.Instance.BytesToKBMBGB((ulong)space)) + resourcesFormStrings.GetString("LowDiskSpaceWarning.Text");
                    }
                    else
                    {
                        this.mLeftFreeSpaceLabel.Text = resourcesFormStrings.GetString("LowDiskSpaceDeny.Text");
                    }

                    mStatusLabelLastTime = currTime;

                    Color color = percentage < 10 ? mFreeSpaceLabelColor1 : mFreeSpaceLabelColor2;
                    this.mLeftFreeSpaceLabel.ForeColor = color;
                }
            }

            // FTP destinations are checked and measured through the controller rather than the
            // file system.
            if (mRightDriveType == MDriveType.FTP_FOLDER)
            {
                if (mMessageSinkController.CheckFTPDirExists())
                {
                    long totalFileCount = backedUpCount > mRightTotal.TotalFiles ? backedUpCount : mRightTotal.TotalFiles;
                    long totalSize = usedSpace > mRightTotal.TotalBytes ? usedSpace : mRightTotal.TotalBytes;
                    this.mRightTotalLinkLabel.Text = String.Format(resourcesFormStrings.GetString("TotalFiles.Text"), totalFileCount, Formatter.Instance.BytesToKBMBGB((ulong)totalSize));

                    if (span > mStatusLabelInterval)
                    {
                        long space = (long)this.DoGetAvailableSpace(mRightFolderPath, mRightDriveType);
                        int percentage = (int)(100f * space / (space + usedSpace));

                        if (space > long.Parse(ConfigurationManager.AppSettings["SpaceWarningLimit"]))
                        {
                            this.mRightFreeSpaceLabel.Text = String.Format(resourcesFormStrings.GetString("Free.Text"), Formatter.Instance.BytesToKBMBGB((ulong)space));
                        }
                        else if (space > long.Parse(ConfigurationManager.AppSettings["SpaceDenyLimit"]) && space <= long.Parse(ConfigurationManager.AppSettings["SpaceWarningLimit"]))
                        {
                            this.mRightFreeSpaceLabel.Text = String.Format(resourcesFormStrings.GetString("Free.Text"), Formatter.Instance.BytesToKBMBGB((ulong)space)) + resourcesFormStrings.GetString("LowDiskSpaceWarning.Text");
                        }
                        else
                        {
                            this.mRightFreeSpaceLabel.Text = resourcesFormStrings.GetString("LowDiskSpaceDeny.Text");
                        }
                        mStatusLabelLastTime = currTime;

                        Color color = percentage < 10 ? mFreeSpaceLabelColor1 : mFreeSpaceLabelColor2;
                        this.mRightFreeSpaceLabel.ForeColor = color;
                    }
                }
                else
                {
                    // An unreachable FTP destination shows the not-available text in the first
                    // free-space color on every call, without waiting for the interval.
                    this.mRightFreeSpaceLabel.ForeColor = mFreeSpaceLabelColor1;
                    this.mRightFreeSpaceLabel.Text = String.Format(resourcesFormStrings.GetString("DestinationNotAvailable.Text"));

                }
            }
            else if (Directory.Exists(mRightFolderPath))
            {
                // Same computation as the left literal-path block, for the right side.
                long totalFileCount = backedUpCount > mRightTotal.TotalFiles ? backedUpCount : mRightTotal.TotalFiles;
                long totalSize = usedSpace > mRightTotal.TotalBytes ? usedSpace : mRightTotal.TotalBytes;
                this.mRightTotalLinkLabel.Text = String.Format(resourcesFormStrings.GetString("TotalFiles.Text"), totalFileCount, Formatter.Instance.BytesToKBMBGB((ulong)totalSize));

                if (span > mStatusLabelInterval)
                {
                    long space = (long)this.DoGetAvailableSpace(mRightFolderPath, mRightDriveType);
                    int percentage = (int)(100f * space / (space + usedSpace));
 
                    if (space > long.Parse(ConfigurationManager.AppSettings["SpaceWarningLimit"]))
                    {
                        this.mRightFreeSpaceLabel.Text = String.Format(resourcesFormStrings.GetString("Free.Text"), Formatter.Instance.BytesToKBMBGB((ulong)space));
                    }
                    else if (space > long.Parse(ConfigurationManager.AppSettings["SpaceDenyLimit"]) && space <= long.Parse(ConfigurationManager.AppSettings["SpaceWarningLimit"]))
                    {
                        this.mRightFreeSpaceLabel.Text = String.Format(resourcesFormStrings.GetString("Free.Text"), Formatter.Instance.BytesToKBMBGB((ulong)space)) + resourcesFormStrings.GetString("LowDiskSpaceWarning.Text");
                    }
                    else
                    {
                        this.mRightFreeSpaceLabel.Text = resourcesFormStrings.GetString("LowDiskSpaceDeny.Text");
                    }
                    mStatusLabelLastTime = currTime;

                    Color color = percentage < 10 ? mFreeSpaceLabelColor1 : mFreeSpaceLabelColor2;
                    this.mRightFreeSpaceLabel.ForeColor = color;
                }
            }
            else if (this.mRightDriveType == MDriveType.DEDICATED_DRIVE && mUNCRightFolderPath != null && Directory.Exists(mUNCRightFolderPath))
            {
                // Same as the block above, against the right UNC path of a dedicated drive.
                long totalFileCount = backedUpCount > mRightTotal.TotalFiles ? backedUpCount : mRightTotal.TotalFiles;
                long totalSize = usedSpace > mRightTotal.TotalBytes ? usedSpace : mRightTotal.TotalBytes;
                this.mRightTotalLinkLabel.Text = String.Format(resourcesFormStrings.GetString("TotalFiles.Text"), totalFileCount, Formatter.Instance.BytesToKBMBGB((ulong)totalSize));

                if (span > mStatusLabelInterval)
                {
                    long space = (long)this.DoGetAvailableSpace(mUNCRightFolderPath, mRightDriveType);
                    int percentage = (int)(100f * space / (space + usedSpace));

                    if (space > long.Parse(ConfigurationManager.AppSettings["SpaceWarningLimit"]))
                    {
                        this.mRightFreeSpaceLabel.Text = String.Format(resourcesFormStrings.GetString("Free.Text"), Formatter.Instance.BytesToKBMBGB((ulong)space));
                    }
                    else if (space > long.Parse(ConfigurationManager.AppSettings["SpaceDenyLimit"]) && space <= long.Parse(ConfigurationManager.AppSettings["SpaceWarningLimit"]))
                    {
                        this.mRightFreeSpaceLabel.Text = String.Format(resourcesFormStrings.GetString("Free.Text"), Formatter.Instance.BytesToKBMBGB((ulong)space)) + resourcesFormStrings.GetString("LowDiskSpaceWarning.Text");
                    }
                    else
                    {
                        this.mRightFreeSpaceLabel.Text = resourcesFormStrings.GetString("LowDiskSpaceDeny.Text");
                    }
                    mStatusLabelLastTime = currTime;

                    Color color = percentage < 10 ? mFreeSpaceLabelColor1 : mFreeSpaceLabelColor2;
                    this.mRightFreeSpaceLabel.ForeColor = color;
                }
            }
        }

        /// <summary>
        /// NOTE: this is the only status label method that is not run on the UI thread,
        /// so no cross thread calls are allowed, watch out.
        /// </summary>
        private void mMessageSinkController_OnProcessingProgress(object sender, ProcessingProgressEventArgs args)
        {
            // UpdateView reads these two on its next tick to build the Synchronizing text.
            mCurrentFile = args.File;
            mCurrentFileProgress = args.Progress;
        }

        /// <summary>
        /// Acts only while NotifyOnSyncFinished is true. Once a status has carried both PENDING and
        /// WARNING, each later status containing WAITING starts mFinishedTimer on the UI thread and
        /// any other status stops it. For example, PENDING|WARNING latches mWasWaiting, and a
        /// following WAITING status queues StartTimer.
        /// </summary>
        private void mMessageSinkController_OnStatusChanged(object sender, EngineControllerStatusChangedEventArgs args)
        {
            if (NotifyOnSyncFinished)
            {
                // The mask test needs both bits; PENDING alone does not latch.
                if ((args.Status & (StatusCode.STATUS_PENDING | StatusCode.STATUS_WARNING)) == (StatusCode.STATUS_PENDING | StatusCode.STATUS_WARNING))
                {
                    mWasWaiting = true;
                }

                if (mWasWaiting)
                {
                    if ((args.Status & StatusCode.STATUS_WAITING) == StatusCode.STATUS_WAITING)
                    {
                        // get the sync engine thread back on the UI thread to start the timer
                        this.BeginInvoke(mFinishTimerInvoker);
                    }
                    else
                    {
                        // Stop is queued with BeginInvoke as well, since the timer belongs to the
                        // UI thread.
                        this.BeginInvoke(new MethodInvoker(mFinishedTimer.Stop));
                    }
                }
            }
        }

        private void mSyncNow_Click(object sender, System.EventArgs e)
        {
            // VerifyJob receives whether Shift is held, and the same state is echoed to the
            // console.
            AutoSyncShell.Instance.Facade.VerifyJob(mJobInfo.Id, Keyboard.ShiftKey);
            Console.WriteLine("Shift Key is {0}", Keyboard.ShiftKey ? "pressed" : "not pressed");
        }

        private void mChangeSelectedSettings_Click(object sender, System.EventArgs e)
        {
            MessageBox.Show("Need to be implemented");
        }

        private void mRemoveJob_Click(object sender, System.EventArgs e)
        {
        }
        private void mEditPictureBox_Click(object sender, System.EventArgs e)
        {
        }
        private void mRemovePictureBox_Click(object sender, System.EventArgs e)
        {
            // Removes this job through the shell facade.
            AutoSyncShell.Instance.Facade.RemoveJob(mJobInfo.Id);
        }
        /// <summary>
        /// If UpdateView throws, the Start call below is skipped, so the timer stays stopped after
        /// the exception is logged; an ObjectDisposedException rethrown by UpdateView ends the
        /// updates this way.
        /// </summary>
        private void mUpdateTimer_Tick(object sender, System.EventArgs e)
        {
            try
            {
                this.mUpdateTimer.Stop();   //No event handling reentrancy.
                UpdateView();
                this.mUpdateTimer.Start();
            }
            catch (Exception ex)
            {
                DBG.WARNING(ex.ToString());
            }
        }

        /// <summary>
        /// Ends a full sync by inactivity: a syncing or pending status marks activity, the first
        /// waiting status after it records the time, and later waiting statuses re-enable the
        /// watcher and clear bFullSyncRunning once both the full-sync start and the last activity
        /// are over 30 seconds old. Other statuses change nothing.
        /// </summary>
        private void CheckSyncFullFlag(StatusCode code)
        {
            if ((code == StatusCode.STATUS_SYNCHRONIZING) || (code == StatusCode.STATUS_PENDING))
            {
                mNeedToResetIdleTime = true;
            }
            else if (code == StatusCode.STATUS_WAITING)
            {
                if (mNeedToResetIdleTime)
                {
                    mLastTimeActive = DateTime.Now;
                    mNeedToResetIdleTime = false;
                }
                else
                {
                    if (bFullSyncRunning)
                    {
                        DateTime now = DateTime.Now;
                        TimeSpan diff1 = now.Subtract(mFullSyncStart);
                        TimeSpan diff2 = now.Subtract(mLastTimeActive);
                        // Both differences must exceed the interval strictly. With a full sync
                        // started at 0 s and activity last recorded at 50 s, a waiting tick at 70
                        // s fails (20 s idle) and one at 81 s passes (81 s and 31 s).
                        if ((diff1 > mIdleInterval) && (diff2 > mIdleInterval))
                        {
                            AutoSyncShell.Instance.Facade.EnableWatcher(mJobInfo.Id, true);
                            bFullSyncRunning = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the panel from the controller on the UI thread: totals and free space, icons,
        /// the full-sync idle state, status text for the masked status, the remove state and
        /// finally the left icon for intervention, errors or warnings. Throws if disposed, returns
        /// early without a controller or off the UI thread, and logs other exceptions.
        /// </summary>
        public void UpdateView()
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }

            if (mMessageSinkController == null)
            {
                DBG.ERROR("Aborting update because MessageSinkController is null");
                return;
            }

            if (this.InvokeRequired)
            {
                DBG.ERROR("UpdateView called on non-UI thread");
                return;
            }
            try
            {
                // Queue count, status and error and warning counts are read once here, and every
                // branch below works from these values.
                QueueStats stats = mMessageSinkController.GetPendingQueueStats();
                long count = stats.count;
                
                StatusCode status = mMessageSinkController.GetStatus();
                int errors = mMessageSinkController.GetFileErrorCount();
                int warnings = mMessageSinkController.GetFileWarningCount();
                StatusCode shortCode = status & StatusCode.STATUS_MASK;  // strip off error, warning

                // UpdateStatsLabel formats the totals before UpdateSyncedFile raises them and
                // UpdateTallyLabel resets them to the controller's figures.
                UpdateStatsLabel();


                UpdateSyncedFile();

                UpdateTallyLabel();

                // Both branches refresh the drive icons; a destination reported as disconnected
                // also hides both transfer arrows, which later branches may show again in the same
                // tick.
                if (!mbDeviceIsConnected)
                {
                    UpdateImageStatus();
                    this.mLeftToRightTransferAnimationPictureBox.Visible = false;
                    this.mRightToLeftTransferAnimationPictureBox.Visible = false;
                }
                else
                {
                    // verify that the destination folder exists
                    UpdateImageStatus();
                }

                // Runs before the status branches, so an idle timeout that clears bFullSyncRunning
                // already changes this tick's text.
                CheckSyncFullFlag(shortCode);

                // Paused: the controller's progress text wins; otherwise the text shows paused,
                // the last sync time, and either the user-intervention note or the click-icon
                // hint. Removal is enabled and the arrows hidden.
                if (shortCode == StatusCode.STATUS_PAUSED)
                {
                    if (mMessageSinkController.GetCurrentProgress().Length > 0)
                    {
                        mStatusLabel.Text = mMessageSinkController.GetCurrentProgress();
                    }
                    else
                    {
                        mStatusLabel.Text = resourcesFormStrings.GetString("Paused.Text");
                        mStatusLabel.Text += "\r\n" + String.Format(resourcesFormStrings.GetString("LastSyncTime.Text"), LastSyncTime.ToString("G", ci));

                        // Any other controller type makes this cast throw InvalidCastException,
                        // which the catch below logs.
                        ProxyMessageSinkController msc = (ProxyMessageSinkController)MessageSinkController;
                        IUserInterventionTask[] tasks = msc.HUD.GetUserInterventionTasks();
                        if (tasks.Length > 0)
                        {
                            mStatusLabel.Text += resourcesFormStrings.GetString("UserIntervention.Text");
                        }
                        else if (errors > 0 || warnings > 0)
                        {
                            mStatusLabel.Text += "\n" + resourcesFormStrings.GetString("ClickIcon.Text");
                        }
                    }

                    this.mLeftToRightTransferAnimationPictureBox.Visible = false;
                    this.mRightToLeftTransferAnimationPictureBox.Visible = false;

                    // Most branches enable removal; STOPPED disables it, and some PENDING and
                    // WAITING sub-cases leave it as an earlier tick set it.
                    mGartelixMain.EnableRemove(true, mJobInfo.Name);
                }
                else if (shortCode == StatusCode.STATUS_PENDING)
                {
                    // Pending: progress text wins and enables removal; otherwise a missing left or
                    // right folder shows the device-not-available text, a running full sync shows
                    // in-progress with both arrows, and a normal pending state shows the friendly
                    // status with an optional pending count and click-icon hint.
                    if (mMessageSinkController.GetCurrentProgress().Length > 0)
                    {
                        mStatusLabel.Text = mMessageSinkController.GetCurrentProgress();
                        if (errors > 0 || warnings > 0)
                        {
                            mStatusLabel.Text += "\n<-- click icon for more information";
                        }

                        mGartelixMain.EnableRemove(true, mJobInfo.Name);
                    }
                    else
                    {
                        // check whether the device is connected :
                        if (bFullSyncRunning)
                        {
                            if (!IsLeftDeviceConnect())
                            {
                                mStatusLabel.Text = resourcesFormStrings.GetString("PendingDeviceNotAvailable.Text");
                            }
                            else if (!IsRightDeviceConnect())
                            {
                                mStatusLabel.Text = resourcesFormStrings.GetString("PendingDeviceNotAvailable.Text");
                            }
                            else
                            {
                                mStatusLabel.Text = resourcesFormStrings.GetString("SyncInProgress.Text");
                                this.mLeftToRightTransferAnimationPictureBox.Visible = true;
                                this.mRightToLeftTransferAnimationPictureBox.Visible = true;
                            }

                        }
                        else
                        {
                            if (!IsLeftDeviceConnect())
                            {
                                mStatusLabel.Text = resourcesFormStrings.GetString("PendingDeviceNotAvailable.Text");
                            }
                            else if (!IsRightDeviceConnect())
                            {
                                mStatusLabel.Text = resourcesFormStrings.GetString("PendingDeviceNotAvailable.Text");
                            }
                            else
                            {
                                mStatusLabel.Text = StatusCodeFormatter.ToFriendlyString(status, true);

                                StatusCode remainingCodes = status & StatusCode.STATUS_WARNING_MASK;

                                // The pending count is appended only when the destination was
                                // reported disconnected, the queue is not empty and the warning
                                // bits equal exactly STATUS_WARNING; 12 queued files give
                                // PendingFilesCount formatted with 12.
                                if (!this.mbDeviceIsConnected && count > 0 && (int)remainingCodes == (int)StatusCode.STATUS_WARNING)
                                {
                                    mFileInProgressLabel.Text = String.Format(resourcesFormStrings.GetString("PendingFilesCount.Text"), count);
                                    mStatusLabel.Text += "\n" + mFileInProgressLabel.Text;
                                }

                                if (errors > 0 || warnings > 0)
                                {
                                    mStatusLabel.Text += "\n" + resourcesFormStrings.GetString("ClickIcon.Text");
                                }

                                mGartelixMain.EnableRemove(true, mJobInfo.Name);
                            }
                        }
                    }
                }
                else if (shortCode == StatusCode.STATUS_WAITING)
                {
                    // Waiting: showLastUpdate turns false only in the full-sync case without
                    // progress text, which keeps both arrows visible and omits the last-update
                    // line; every other waiting case hides the arrows, appends the last-update
                    // line and enables removal.
                    bool showLastUpdate = true;
                    if (mMessageSinkController.GetCurrentProgress().Length > 0)
                    {
                        mStatusLabel.Text = mMessageSinkController.GetCurrentProgress();
                        if (errors > 0 || warnings > 0)
                        {
                            mStatusLabel.Text += "\n" + resourcesFormStrings.GetString("ClickIcon.Text");
                        }
                    }
                    else
                    {
                        String baseString = StatusCodeFormatter.ToFriendlyString(status, true);

                        if (bFullSyncRunning)
                        {
                            if (!IsLeftDeviceConnect())
                            {
                                this.mStatusLabel.Text = resourcesFormStrings.GetString("DeviceNotAvailable.Text");
                            }
                            else if (!IsRightDeviceConnect())
                            {
                                this.mStatusLabel.Text = resourcesFormStrings.GetString("DeviceNotAvailable.Text");
                            }
                            else
                            {
                                this.mStatusLabel.Text = resourcesFormStrings.GetString("SyncInProgress.Text");
                            }

                            this.mLeftToRightTransferAnimationPictureBox.Visible = true;
                            this.mRightToLeftTransferAnimationPictureBox.Visible = true;
                            showLastUpdate = false;
                        }
                        else
                        {	
                            if (!IsLeftDeviceConnect())
                            {
                                this.mStatusLabel.Text = resourcesFormStrings.GetString("DeviceNotAvailable.Text");
                            }
                            else if (!IsRightDeviceConnect())
                            {
                                this.mStatusLabel.Text = resourcesFormStrings.GetString("DeviceNotAvailable.Text");
                            }
                            else
                            {
                                this.mStatusLabel.Text = baseString;
                            }
                            if (errors > 0 || warnings > 0)
                            {
                                mStatusLabel.Text += "\n" + resourcesFormStrings.GetString("ClickIcon.Text");
                            }
                        }
                    }

                    if (showLastUpdate)
                    {
                        this.mLeftToRightTransferAnimationPictureBox.Visible = false;
                        this.mRightToLeftTransferAnimationPictureBox.Visible = false;

                        mFileInProgressLabel.Text = mLastUpdateText;
                        mStatusLabel.Text += "\n" + mFileInProgressLabel.Text;

                        mGartelixMain.EnableRemove(true, mJobInfo.Name);
                    }
                }
                else if (shortCode == StatusCode.STATUS_SYNCHRONIZING)
                {
                    // Synchronizing: the text defaults to 100 percent and takes the stored percent
                    // when it lies in 1 to 100; showing 100 resets it to 0, so until the next
                    // progress event the text stays at 100. Progress 40 shows 40, progress 0 shows
                    // 100.
                    if (mCurrentFile != null)
                    {
						mStatusLabel.Text = String.Format(resourcesFormStrings.GetString("Synchronizing.Text"), Path.GetFileName(mCurrentFile), 100);
						if (mCurrentFileProgress > 0 && mCurrentFileProgress <= 100)
						{
							mStatusLabel.Text = String.Format(resourcesFormStrings.GetString("Synchronizing.Text"), Path.GetFileName(mCurrentFile), mCurrentFileProgress);
							if (mCurrentFileProgress == 100)
							{
								mCurrentFileProgress = 0;
							}
						}
                        // UpdateProgressAnimationArrow picks the arrows from the folder the file
                        // sits under.
                        UpdateProgressAnimationArrow(mCurrentFile);
                        mFileInProgressLabel.Text = mLastUpdateText;
                    }
                    else
                    {
                        // No current file means scanning; the arrows are switched on only when
                        // there are no errors or warnings, otherwise they stay as they were.
                        this.mStatusLabel.Text = resourcesFormStrings.GetString("Scanning.Text");
                        if (errors > 0 || warnings > 0)
                        {
                            mStatusLabel.Text += "\n" + resourcesFormStrings.GetString("ClickIcon.Text");
                        }
                        else
                        {
                            this.mLeftToRightTransferAnimationPictureBox.Visible = true;
                            this.mRightToLeftTransferAnimationPictureBox.Visible = true;
                        }
                    }
                    mGartelixMain.EnableRemove(true, mJobInfo.Name);
                }
                else if (shortCode == StatusCode.STATUS_STOPPED)
                {
                    // Stopped disables removal and animates the text: while it starts with the
                    // friendly status and is under 70 characters, each tick appends " ", then it
                    // restarts. A 20-character status grows by 2 per tick to 70 after 25 ticks and
                    // is reset on the next.
                    mGartelixMain.EnableRemove(false, mJobInfo.Name);
                    String str = StatusCodeFormatter.ToFriendlyString(status, true);

                    if (mStatusLabel.Text.StartsWith(str) && mStatusLabel.Text.Length < 70)
                    {
                        mStatusLabel.Text += " .";
                    }
                    else
                    {
                        mStatusLabel.Text = str;
                    }
                }
                else
                {
                    // Any other status shows its friendly text with the optional click-icon hint
                    // and enables removal.
                    this.mStatusLabel.Text = StatusCodeFormatter.ToFriendlyString(status, true);
                    if (errors > 0 || warnings > 0)
                    {
                        mStatusLabel.Text += "\n" + resourcesFormStrings.GetString("ClickIcon.Text");
                    }
                    mGartelixMain.EnableRemove(true, mJobInfo.Name);
                }

                // handle user intervention issues
                StatusCode remaining = status & StatusCode.STATUS_WARNING_MASK;
                bool needIntervention = ((remaining & HUD.USERINTERVENTION) != 0 );
                if (needIntervention)
                {
                    mLeftFolderPictureBox.Image = mUIRImage;
                } else if (errors > 0)
                {
                    mLeftFolderPictureBox.Image = mJobHasErrorsImage;
                } else if (warnings > 0)
                {
                    mLeftFolderPictureBox.Image = mJobHasWarningsImage;
                }
            }
            catch (ObjectDisposedException)
            {
                // Rethrown to the caller; from the update timer this means the exception is logged
                // there and the timer is not restarted.
                throw;
            }
            catch (Exception anything)
            {
                // Other failures are logged and UpdateView returns normally, so the timer keeps
                // running.
                DBG.ERROR(anything.ToString());
            }
        }

        /// <summary>
        /// Each arrow is set on its own from a case-insensitive prefix test, so a file under
        /// neither folder hides both and one under both shows both. A null folder path throws,
        /// which UpdateView's catch logs.
        /// </summary>
        private void UpdateProgressAnimationArrow(String path)
        {
            if (path.ToLower().StartsWith(mRightFolderPath.ToLower()))
            {
                this.mRightToLeftTransferAnimationPictureBox.Visible = true;
            }
            else
            {
                this.mRightToLeftTransferAnimationPictureBox.Visible = false;
            }

            if (path.ToLower().StartsWith(mLeftFolderPath.ToLower()))
            {
                this.mLeftToRightTransferAnimationPictureBox.Visible = true;
            }
            else
            {
                this.mLeftToRightTransferAnimationPictureBox.Visible = false;
            }
        }

        /// <summary>
        /// True only when both sides pass their checks.
        /// </summary>
        private bool IsDeviceConnect()
        {
            return IsLeftDeviceConnect() && IsRightDeviceConnect();
        }

        /// <summary>
        /// The left folder counts as present if the literal path exists, or for a dedicated drive
        /// if its UNC path exists; an exception from the checks is logged and reported as not
        /// connected.
        /// </summary>
        private bool IsLeftDeviceConnect()
        {
            bool isConnect = false;
            try
            {
                if (Directory.Exists(mLeftFolderPath))
                {
                    isConnect = true;
                }
                else if (mLeftDriveType == MDriveType.DEDICATED_DRIVE && mUNCLeftFolderPath != null)
                {
                    if (Directory.Exists(mUNCLeftFolderPath))
                    {
                        isConnect = true;
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("IsDeviceConnect: " + e.ToString());
                isConnect = false;
            }
            return isConnect;
        }

        /// <summary>
        /// An FTP right side is checked through the controller; otherwise the literal path comes
        /// first, then a dedicated drive's UNC path. Exceptions, including those from the FTP
        /// check, are logged and give false.
        /// </summary>
        private bool IsRightDeviceConnect()
        {
            bool isConnect = false;
            try
            {
                if (mRightDriveType == MDriveType.FTP_FOLDER)
                {
                    if (mMessageSinkController.CheckFTPDirExists())
                    {
                        isConnect = true;
                    }
                }
                else if (Directory.Exists(mRightFolderPath))
                {
                    isConnect = true;
                }
                else if (this.mRightDriveType == MDriveType.DEDICATED_DRIVE && mUNCRightFolderPath != null)
                {
                        if (Directory.Exists(mUNCRightFolderPath))
                        {
                            isConnect = true;
                        }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("IsDeviceConnect: " + e.ToString());
                isConnect = false;
            }
            return isConnect;
        }

        /// <summary>
        /// Called on every tick from UpdateView, so the icons follow the folder checks even without
        /// destination status events.
        /// </summary>
        private void UpdateImageStatus()
        {
            if (IsLeftDeviceConnect())
            {
                mLeftFolderPictureBox.Image = mLeftImageOn;
            } 
            else 
            {
                mLeftFolderPictureBox.Image = mLeftImageOff;
            }

            if (IsRightDeviceConnect())
            {
                mRightFolderPictureBox.Image = mRightImageOn;
            }
            else
            {
                mRightFolderPictureBox.Image = mRightImageOff;
            }
        }

        /// <summary>
        /// Walks the folder tree under path; an exception is logged and the tally gathered up to
        /// that point is returned.
        /// </summary>
        private FSTally2Info GetTallyInfo(String path)
        {
            FSTally2Info tally = new FSTally2Info(0, 0);
            try
            {
                DoGetTallyInfo(path, ref tally);
            }
            catch (Exception e)
            {
                DBG.ERROR("GetTallyInfo: " + e.ToString());
            }
            return tally;
        }

        /// <summary>
        /// Recursive walk that adds the visible files of each directory, skipping any file or
        /// subdirectory marked hidden, system or temporary. A null or missing path adds nothing. An
        /// error while listing or walking subdirectories is logged at this level and the remaining
        /// siblings here are skipped, but counts already added stay. Three visible files of 10, 20
        /// and 30 bytes plus a hidden one add 3 files and 60 bytes.
        /// </summary>
        private void DoGetTallyInfo(String path, ref FSTally2Info tally)
        {
            if (path == null)
            {
                return;
            }

            long fileCount = 0;
            long fileSize = 0;

			DirectoryInfo dInfo = new DirectoryInfo(path);

			if (dInfo.Exists)
			{
				FileInfo[] fInfo = dInfo.GetFiles();

				foreach (FileInfo f in fInfo)
				{
					if ((f.Attributes & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary)) == 0)
					{
						fileCount++;
						fileSize += f.Length;
					}
				}

				tally.Add(fileCount, fileSize);

				try
				{
					DirectoryInfo[] dirInfo = dInfo.GetDirectories();

					foreach (DirectoryInfo y in dirInfo)
					{
						if ((y.Attributes & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary)) == 0)
						{
							DoGetTallyInfo(y.FullName, ref tally);
						}
					}
				}
				catch (Exception ex)
				{
                    DBG.ERROR(String.Format("Current path: {0} - {1}", path, ex.ToString()));
				}
			}
        }

        /// <summary>
        /// Free bytes for a side: FTP destinations ask the controller, other paths read the drive
        /// of their root. A missing path or a network drive gives 0, and only IOException is caught
        /// here, so other exceptions reach the caller.
        /// </summary>
        private UInt64 DoGetAvailableSpace(String path, MDriveType driveType)
        {
            UInt64 freeSpace = 0;
            if (driveType == MDriveType.FTP_FOLDER)
            {
                    //get the disk space there
                    try
                    {
                        freeSpace = mMessageSinkController.GetFreeSpace();
                    }
                    catch (Exception anything)
                    {
                        DBG.ERROR(anything.ToString());
                    }
            }
            else
            {

                try
                {
                    if (Directory.Exists(path))
                    {
                        // Path.GetPathRoot gives "D:\" for D:\Docs\x and "\\host\share" for
                        // \\host\share\x.
                        MDriveInfo info = new MDriveInfo(Path.GetPathRoot(path));
                        if (info.DriveType == MDriveInfo.DeviceType.NETWORKDRIVE)
                        {
                            freeSpace = 0;
                        }
                        else
                        {
                            freeSpace = info.FreeSpace;
                        }
                    }
                }
                catch (IOException ex)
                {
                    DBG.ERROR(ex.ToString());
                }
            }

            return freeSpace;
        }

        /// <summary>
        /// Runs pending user-intervention tasks first; only when none was resolved and the
        /// controller reports errors or warnings does the error log dialog open, modally, and it is
        /// disposed once closed.
        /// </summary>
        private void mLeftFolderPictureBox_Click(object sender, System.EventArgs e)
        {
            bool didIntervention = this.DoUserInterventionTasks();
            if (!didIntervention)           // didn't do a task? show the error log.
            {
                int errors = this.mMessageSinkController.GetFileErrorCount();
                int warnings = this.mMessageSinkController.GetFileWarningCount();

                if (errors > 0 || warnings > 0)
                {
                    ErrorLogDlg errorLog = new ErrorLogDlg(mGartelixMain.Shell, mMessageSinkController.GetMessageSinkId().ToString(), mMessageSinkController.GetName());
                    errorLog.ShowDialog();
                    errorLog.Dispose();
                }
            }
        }

        private void mRightFolderPictureBox_Click(object sender, System.EventArgs e)
        {
            // Only Shift-clicks act; the UNC path is explored for a dedicated drive that has one,
            // the literal right path otherwise.
            if (Keyboard.ShiftKey)
            {
                if (this.mRightDriveType == MDriveType.DEDICATED_DRIVE && mUNCRightFolderPath != null)
                {
					Shell32.ShellExecuteA(0, "explore", mUNCRightFolderPath, null, null, Shell32.SW_SHOWNORMAL);
                }
                else
                {
					Shell32.ShellExecuteA(0, "explore", mRightFolderPath, null, null, Shell32.SW_SHOWNORMAL);
                }
            } 
        }

        /// <summary>
        /// extension function which iterates the list of IUserInterventionTask objects
        /// across the current controller and initialize each as necessary.
        /// </summary>
        /// <returns>false if there were no intervention issues to resolve</returns>
        private bool DoUserInterventionTasks()
        {
            bool didIntervention = false;

            if (mMessageSinkController != null)
            {
                ProxyMessageSinkController msc = (ProxyMessageSinkController)this.MessageSinkController;

                IUserInterventionTask[] tasks = msc.HUD.GetUserInterventionTasks();
                if (tasks.Length > 0)
                {
                    foreach (IUserInterventionTask task in tasks)
                    {
                        DBG.INFO("DoUserInterventionTasks called: task = " + task.GetType().ToString());
                        // Out-of-space tasks are removed without running; any other task runs
                        // against the panel's form and is removed only when Run returns true.
                        // Either kind of removal counts as an intervention.
                        if (task is OutOfSpaceUserInterventionTask)
                        {
                            msc.HUD.RemoveUserInterventionTask(task);
                            didIntervention = true;
                        }
                        else
                        {
                            if (task.Run(this.FindForm(), MessageSinkController))
                            {
                                msc.HUD.RemoveUserInterventionTask(task);
                                didIntervention = true;
                            }
                        }
                    }

                    // Whenever tasks existed, the message sink is reconfigured and the controller
                    // resumed, even if no task succeeded.
                    AutoSyncShell.Instance.Facade.GetEngineController().ConfigMessageSink(msc.GetMessageSinkId());

                    mMessageSinkController.Resume();
                }
            }
            return didIntervention;
        }

        /// <summary>
        /// Opens the left folder in the shell's explorer view without needing Shift, using the UNC
        /// path for a dedicated drive that has one.
        /// </summary>
        private void mLeftTotalLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (this.mLeftDriveType == MDriveType.DEDICATED_DRIVE && mUNCLeftFolderPath != null)
            {
				Shell32.ShellExecuteA(0, "explore", mUNCLeftFolderPath, null, null, Shell32.SW_SHOWNORMAL);
            }
            else
            {
				Shell32.ShellExecuteA(0, "explore", mLeftFolderPath, null, null, Shell32.SW_SHOWNORMAL);
            }
        }

        /// <summary>
        /// Right-side counterpart of the left link click, with the same path choice.
        /// </summary>
        private void mRightTotalLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (this.mRightDriveType == MDriveType.DEDICATED_DRIVE && mUNCRightFolderPath != null)
            {
				Shell32.ShellExecuteA(0, "explore", mUNCRightFolderPath, null, null, Shell32.SW_SHOWNORMAL);
            }
            else
            {
				Shell32.ShellExecuteA(0, "explore", mRightFolderPath, null, null, Shell32.SW_SHOWNORMAL);
            }
        }

        /// <summary>
        /// Reads the stored time from the controller's settings file using the invariant culture;
        /// an empty value leaves LastSyncTime at DateTime.MinValue and the text null. A value that
        /// does not parse throws out of Load.
        /// </summary>
        private void GetLastUpdateTime()
        {
            Settings settings = new Settings(String.Empty, mMessageSinkController.PathToSettings());
            String lastUpdateTime = settings.GetSettingStr("Instance", "LastUpdateTime", String.Empty);

            if (lastUpdateTime != String.Empty)
            {
                LastSyncTime = Convert.ToDateTime(lastUpdateTime, CultureInfo.InvariantCulture);
                mLastUpdateText = String.Format(resourcesFormStrings.GetString("LastSyncTime.Text"), LastSyncTime.ToString("G", ci));
            }
        }

        /// <summary>
        /// Writes LastSyncTime in the invariant "G" form, MM/dd/yyyy HH:mm:ss, to the instance
        /// settings file found by the job ID; GetLastUpdateTime parses this form with the invariant
        /// culture.
        /// </summary>
        private void SaveLastUpdateTime()
        {
            String lastUpdateTime = LastSyncTime.ToString("G", CultureInfo.InvariantCulture);
            DBG.INFO("JobItemPanel::SaveLastUpdateTime() - Last update time stored at destination = " + lastUpdateTime);
            Settings settings = new Settings(String.Empty, ConfigManager.Instance.PathToInstanceSettings(mJobInfo.Id.ToString()));
            settings.SaveSettingStr("Instance", "LastUpdateTime", lastUpdateTime);
        }

        private void mPlanNameLabel_Click(object sender, System.EventArgs e)
        {

        }

        private void gradientPanel1_Enter(object sender, System.EventArgs e)
        {
        }
    }
}
