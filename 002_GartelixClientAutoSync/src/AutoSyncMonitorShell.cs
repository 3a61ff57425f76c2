/*
 * A hidden, borderless form that owns the notification-area icon and its menu, relays sync-engine
 * events to the user, and opens the manager window and dialogs when asked. The constructor reads
 * the culture and verify-schedule settings. The Load handler then runs a fixed startup sequence:
 * registry URLs, registration and trial check, settings, alerts, tray icon, remoting, delegates,
 * engine hookup, status timer, window messages, device watcher, first-run wizard and registry
 * monitor. Engine callbacks arrive on other threads and reach the UI through BeginInvoke with
 * stored delegates. Separate timers drive the icon state and background job verification.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;
using Microsoft.Win32;
using System.Security.Permissions;
using System.Diagnostics;
using System.Globalization;
using System.Configuration;
using System.Threading;
using System.ServiceProcess;
using Gartelix.Client.Classes;

using Galvilix.Utility;
using Galvilix.Interop;
using Galvilix.DataClad;
using Galvilix.DataClad.Providers;
using Galvilix.DataClad.Utility;
using Galvilix.DataClad.GartelixRemoteCore;
using Galvilix.DataClad.DetectExternalDeviceManager;
using Galvilix.BMU;
using Galvilix.BMU.Configuration;

namespace Gartelix.Client.AutoSync
{
    /// <summary>
    /// MainForm, a windows form stored within a system tray bubble.
    /// </summary>
    [PermissionSetAttribute( SecurityAction.LinkDemand, Name="FullTrust" )]
    [PermissionSetAttribute( SecurityAction.InheritanceDemand, Name="FullTrust" )]
    public class AutoSyncMonitorShell : System.Windows.Forms.Form
    {
        // Custom windows messages
            #region Custom windows messages Enumerators

        public const uint WM_USER = 0x0400; /* WM_USER                  0x0400 */
        /// <summary>
        /// Standard Windows session values; DefWndProc reacts to WM_ENDSESSION and compares its
        /// lParam with ENDSESSION_CLOSEAPP.
        /// </summary>
        public const Int32 WM_QUERYENDSESSION = 0x11;
	    public const Int32 WM_ENDSESSION      = 0x16;
	    /// <summary>
	    /// DefWndProc compares lParam for equality, not as a bit test, so an lParam that carries
	    /// other flags alongside this one goes to the base handler instead of exiting.
	    /// </summary>
	    public const Int32 ENDSESSION_CLOSEAPP = 0x1;

            #endregion End Enumerators Region

        /// <summary>
        /// Other Constants
        /// </summary>
            #region Constant

        private const string mPurchaseWindowTitle = "Software Delivery Wizard";
        
            #endregion End Constant

        /// <summary>
        /// GetString is called without a culture argument, so each lookup uses the calling thread's
        /// CurrentUICulture; that is why many methods below reset the thread culture before reading
        /// strings.
        /// </summary>
        private ResourceManager resourcesFormStrings = new ResourceManager("Gartelix.Client.AutoSync.FormStrings",Assembly.GetExecutingAssembly());
        /// <summary>
        /// The CurrentUICulture app setting must be present; a missing key passes null to the
        /// CultureInfo constructor, which throws while the form is being created.
        /// </summary>
        private CultureInfo ci = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);

        /// <summary>
        /// Cached copy of the product key, assigned only at the end of CheckRegistration;
        /// IsRegistered reads this field, so it reports false until CheckRegistration has run with
        /// a valid key.
        /// </summary>
        private string mProductKey = string.Empty;
        /// <summary>
        /// Default only; LoadSettings replaces it with BackOff/WaitIntervalSeconds, and
        /// CalculateBackOffTime adds it to the last observed user input time.
        /// </summary>
        private int mBackOffInterval = 10;  // seconds
        private UpdateVersionItem mUpdateVersionItem = new UpdateVersionItem();
        /// <summary>
        /// Cleared once the evaluation dialog has closed, or when an external device is detected,
        /// so ShowSyncMonitor offers that dialog at most once per process.
        /// </summary>
        private bool bShowEvalForm = true;
        /// <summary>
        /// Created and started in AttachToSyncController, stopped by DoExit through its DoOnStop,
        /// and disposed in Dispose.
        /// </summary>
        private BMUService mBMUService;

        /// <summary>
        /// dll import from the windows kernel.
        /// Get handle to a window and set the handler to the Windows API to allow FindWindowForm to set foreground
        /// </summary>
            #region  Windown User32 Commands
        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern uint FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// This uint overload takes the uint that the FindWindow import returns and is what
        /// ShowPurchaseForm calls; the IntPtr overload below maps to the same user32 entry point.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern uint SetForegroundWindow(uint hWnd);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow", CharSet=System.Runtime.InteropServices.CharSet.Auto, SetLastError=true)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);       

        [DllImport("user32.dll", EntryPoint = "ShowWindowAsync", CharSet=System.Runtime.InteropServices.CharSet.Auto, SetLastError=true)]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        
        [DllImport("user32.dll", EntryPoint = "IsIconic", CharSet=System.Runtime.InteropServices.CharSet.Auto, SetLastError=true)]
        public static extern bool IsIconic(IntPtr hWnd);
            #endregion

        /// <summary>
        /// The main form that will bring up the scheduling screens.
        /// </summary>
            #region Sync Quatro
        private MainForm2 mGartelixMain = null;
        /// <summary>
        /// Built in the constructor from the command-line arguments; later code reads the keys
        /// no_ui, silent, Update, Desc, URL and Ver.
        /// </summary>
        private ArgumentsParser mArgCmd = null;
        private bool mUpdateAvailable = false;
        /// <summary>
        /// Each dialog field below is non-null only while its dialog is open, so a second request
        /// reactivates the open instance instead of creating another.
        /// </summary>
        private EvalForm mEvalForm = null;
        private AboutBox mAbout = null;
        private FeedbackForm mFeedbackForm = null;
        private RegisterEmailForm mRegisterEmailForm = null;
        /// <summary>
        /// Points at the registration dialog while it is modal and is reset to null when that
        /// dialog closes.
        /// </summary>
        private Form mOpenModalForm = null;

        /// <summary>
        /// Both ids come from RegisterWindowMessage by name, so any process that registers the same
        /// strings gets the same values and can post them to this window; both stay zero until
        /// RegisterQuitMessage runs during Load.
        /// </summary>
        private static uint sQuitGartelixMessage;
        private static uint sOpenGartelixMessage;
            #endregion Sync Quatre Region

        /// <summary>
        ///  Alert, scheduler, and status update fields
        /// </summary>
            #region Alert/Scheduler/StatusUpdate

        private NotificationForm mDesktopAlert;
        /// <summary>
        /// Each Guid tags one kind of balloon; mNotifyIcon_BalloonClick compares the clicked
        /// balloon's id against these to choose an action.
        /// </summary>
        private Guid mExpiredMessageId = Guid.NewGuid();
        private Guid mCloseMainWindowId = Guid.NewGuid();
        private Guid mDoVerifyId = Guid.NewGuid();
        private Guid mGoUrlId = Guid.NewGuid();
        /// <summary>
        /// Set by MessageSinkController_OnNotifyUser when a notification carries a URL, then opened
        /// and cleared when the balloon tagged with mGoUrlId is clicked.
        /// </summary>
        private string mLastGoUrl = string.Empty;

            #region Session Ending Service

        /// <summary>
        /// Configured in InitializeComponent to tick every 3600000 ms, that is once an hour, and
        /// enabled near the end of the Load handler.
        /// </summary>
        private System.Windows.Forms.Timer mScheduleVerifyTimer;
        /// <summary>
        /// Started by DoVerifyInit and aborted in Dispose if it is still set.
        /// </summary>
        private Thread mVerifyInitThread;
        /// <summary>
        /// Becomes true once either verification pass finishes, successfully or not, which also
        /// ends the waiting loop in DoInitVerifySyncJobs; it is exposed publicly through
        /// RunInitVerify.
        /// </summary>
        private bool mbRunInitVerify = false;
        /// <summary>
        /// Hours between scheduled verifications, taken from the ScheduledVerify app setting with a
        /// floor of 6.
        /// </summary>
        private int correctedTime = 0;
        /// <summary>
        /// Due time of the next scheduled verification, in DateTime ticks, mirrored in the registry
        /// value ScheduleVerifyTime so it survives restarts.
        /// </summary>
        private long dateticks = 0;

        /// <summary>
        /// Holds only the most recent scheduled-verify thread; each due tick creates a new one.
        /// </summary>
        private Thread mScheduledVerifyInitThread = null;

        private MenuItem mSuspendSyncJobsMenuItem;
        /// <summary>
        /// Set to mRegisterSelected while the registration dialog is open and back to empty when it
        /// closes.
        /// </summary>
        private string mSelectedItem = string.Empty;
        private string mRegisterSelected = "Register Selected";
        /// <summary>
        /// Refreshed by UpdateStatus whenever the engine reports pending, verifying or progress;
        /// DoInitVerifySyncJobs waits until this is more than mIdleInterval in the past.
        /// </summary>
        private DateTime mLastBackupActivity = DateTime.Now;
        private TimeSpan mIdleInterval = new TimeSpan(0, 0, 10);

        /// <summary>
        /// Thread entry for scheduled verification; the catch keeps an exception from escaping the
        /// worker thread, where an unhandled exception would end the whole process.
        /// </summary>
        private void DoInitScheduledVerify()
        {
            try
            {
                ScheduledVerify();
            }
            catch (Exception ex)
            {
                DBG.VERBOSE("DoInitScheduledVerify: " + ex.ToString());
            }
        }
        /// <summary>
        /// Fires hourly and compares against the due time. Once that time is reached, it starts a
        /// verification thread and sets the next due time, also in the registry: now plus
        /// correctedTime hours, so 6 hours at 09:00 gives 15:00.
        /// </summary>
        private void mScheduleVerifyTimer_Tick(object sender, System.EventArgs e)
        {
            // The timer only fires hourly, so verification starts at the first tick on or after
            // the due time, which can be up to an hour late.
            DateTime now = DateTime.Now;

            if (now.CompareTo(new DateTime(dateticks)) >= 0)
            {
                DBG.INFO("Started scheduled verification.");
                // Work runs on a new worker thread so the UI-thread tick returns at once.
                DoScheduledVerifyInit();

                // The next due time is measured from the current moment, not from the previous due
                // time, so lateness does not accumulate into a backlog of runs.
                dateticks = DateTime.Now.AddHours(correctedTime).Ticks;
                RegistryConfigInfo.Instance.SetValue("ScheduleVerifyTime", dateticks.ToString());
            }
        }
        /// <summary>
        /// Runs on a worker thread and does nothing when the engine reports StatusNotRunning. It
        /// walks the local file-system jobs, keeping only those whose rule folders all exist
        /// (PathExist) and whose configured destination begins with a double backslash, and for
        /// each one it disables the file watcher before requesting verification.
        /// </summary>
        private void ScheduledVerify()
        {
            try
            {
                if (AutoSyncShell.Instance.Facade.GetEngineStatus() != StatusCode.StatusNotRunning)
                {
                    // Only jobs of the LocalFileSystem provider type are enumerated; other
                    // provider types are never verified here.
                    JobInfo[] jobInfos = AutoSyncShell.Instance.Facade.EnumJobs(ProviderType.LocalFileSystem);
                    Hashtable job;
                    foreach (JobInfo jobInfo in jobInfos)
                    {
                        try
                        {
                            if (this.PathExist(jobInfo.Id.ToString()))
                            {
                                job = jobInfo.Controller.GetProvider().GetConfig();
                                // If the config has no "dest" entry the cast yields null and
                                // StartsWith throws, which skips that job in the catch below.
                                if (((string)job["dest"]).StartsWith(@"\\"))
                                {
                                    // The watcher is switched off before VerifyJob is called on
                                    // the same job.
                                    AutoSyncShell.Instance.Facade.EnableWatcher(jobInfo.Id, false);
                                    DBG.VERBOSE("Disable Watcher: " + jobInfo.Id.ToString());
                                    AutoSyncShell.Instance.Facade.VerifyJob(jobInfo.Id, false);
                                    DBG.INFO("VerifyJob: " + jobInfo.Name);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DBG.ERROR("VerifyJob " + jobInfo.Name + ": " + ex.ToString());
                        }
                        // The 5-second pause follows every job, including skipped and failed ones,
                        // so four jobs keep this thread busy for at least 20 seconds.
                        Thread.Sleep(5000);
                    }
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
            }
            finally
            {
                // Runs even after an exception, so a failed scheduled pass still marks the initial
                // verification as done.
                mbRunInitVerify = true;
            }
        }

        /// <summary>
        /// Writes StartupDelayFlag = True to the registry when Windows reports that the session is
        /// ending; this handler is attached in the constructor.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            RegistryConfigInfo.Instance.SetValue("StartupDelayFlag", true.ToString());
        }
            #endregion

            #endregion

        /// <summary>
        /// Icon (system tray) fields
        /// </summary>
            #region Icon

        enum IconAnimationState
        {
            /// <summary>
            /// The numeric values are used directly as indexes into mSysTrayIcons, so the icon
            /// strip must hold an image at every index that UpdateSystemTrayIcon reads, in this
            /// order.
            /// </summary>
            NotRunning = 0,
            Idle,
            Pending,
            Error,
            Warning,
            Running
        };

        #endregion
        /// <summary>
        /// Created in InitializeSysTrayIcon and exposed through the NotifyIcon property; every
        /// balloon in this class goes through it.
        /// </summary>
        private NotifyIconEx mNotifyIcon;
        /// <summary>
        /// One Icon per image in mSysTrayIconImageList, built by BuildSysTrayIconList and disposed
        /// in Dispose.
        /// </summary>
        private Icon[] mSysTrayIcons;
        private ContextMenu mMenu;
        private MenuItem mAboutMenuItem;
        private MenuItem menuItem1;
        private MenuItem mShowAlertsMenuItem;
        private MenuItem menuItem2;
        private MenuItem mOpenManagerMenuItem;
        private MenuItem mExitMenuItem;
        /// <summary>
        /// This list receives two strips: DoBranding adds the branded or resource strip in the
        /// constructor, then BuildSysTrayIconList adds the embedded bitmap during Load. The state
        /// indexes therefore address the first strip's images, and the second strip's images follow
        /// them.
        /// </summary>
        private ImageList mSysTrayIconImageList;

        /// <summary>
        /// UI interaction fields
        /// </summary>
            #region UI Interaction

        // multithreading UI
        public DelegateUpdateString mDelegateErrorMessage;
        /// <summary>
        /// Created in SetUpMessageDelegates; engine callbacks post them with BeginInvoke so that
        /// the UI work runs on the form's thread.
        /// </summary>
        public DelegateUpdateString mDelegateActivityMessage;
        public DelegateUpdateStatus mDelegateStatusChanged;
        /// <summary>
        /// Also handed to the main window as its OnLaunchWizard delegate when ShowSyncMonitor
        /// creates it.
        /// </summary>
        public DelegateLaunchWizard mDelegateLaunchWizard;
        /// <summary>
        /// Created in SetDeviceHandle with this form's window handle; its Notify events forward
        /// drive arrivals and removals to the facade.
        /// </summary>
        private DeviceEventWatcher mDeviceWatcher;

        /// <summary>
        /// cbSize is filled in by InstallSystemHooks before CheckForUserInput calls
        /// GetLastInputInfo, because the Win32 call requires the structure size to be set.
        /// </summary>
        private Win32LastInputInfo mLastUserInputInfo = new Win32LastInputInfo();
        /// <summary>
        /// True only when the EnableBackOff setting equals bool.TrueString exactly ("True"), so a
        /// value such as "true" leaves back-off off.
        /// </summary>
        private bool mEnableBackoff = false;
        /// <summary>
        /// Last input tick count seen; a new value means new user input, and mLastUserActivity is
        /// then set to the current time.
        /// </summary>
        private int mLastUserActivityTickCount;
        private DateTime mLastUserActivity = DateTime.Now;
        /// <summary>
        /// Last value passed to SetBackOffTime, kept so BackedOff is only written when the computed
        /// time changes.
        /// </summary>
        private DateTime mLastBackOffTime = DateTime.Now;
        private System.Windows.Forms.Timer mUpdateTimer;
        private System.Windows.Forms.Timer mIconAnimator;
        /// <summary>
        /// Created in InitializeRemoting and disposed in Dispose; it stays null if the pipe setup
        /// fails.
        /// </summary>
        private FSStoreSyncProxyRegistrar mFSStoreSyncProxyRegistrar;

        // Status fields that are updated independent of the UI
        private StatusCode mStatus;
        /// <summary>
        /// Controls the Windows service named AutoSyncService (set in InitializeComponent); the
        /// start and stop helpers poll it.
        /// </summary>
        private System.ServiceProcess.ServiceController mBMUServiceController;

        // the registry monitor thread
        private Thread mRegistryProcessor;

        // registry monitor instance
        private RegistryMonitor mRegistryMonitor;

        /// <summary>
        /// Assigned here and again in the constructor; both read the same singleton instance.
        /// </summary>
        private RegistryConfigInfo mRegistry = RegistryConfigInfo.Instance;

        //	The class which provides information about the external device.
        private IRegisterExternalDevice mRegisterExternalDevice = null;

        /// <summary>
        /// Used by RegisterWDExternalDevice to look for an attached external device for the
        /// configured OEM.
        /// </summary>
        private Galvilix.DataClad.DetectExternalDeviceManager.DetectExternalDeviceManager mDetectExternalDeviceManager = new Galvilix.DataClad.DetectExternalDeviceManager.DetectExternalDeviceManager();

        private System.ComponentModel.IContainer components;
            #endregion UI Interaction Region

        #region Monitor Shell UI
        /// <summary>
        /// The thread culture is set before InitializeComponent so that ApplyResources loads menu
        /// and form text for the configured UI culture.
        /// </summary>
        public AutoSyncMonitorShell(string[] args)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
            InitializeComponent();
            // Overrides the window title with the MonitorShellWindow app setting when present;
            // otherwise the resource title is kept.
            SetMonitorShellWindow();

            mArgCmd = new ArgumentsParser(args);
            mRegistry = RegistryConfigInfo.Instance;
            
            // DoBranding also adds the first icon strip, which fixes the icon indexes used later
            // by UpdateSystemTrayIcon.
            DoBranding();           // must go first, other initializer methods rely on branding    
            
            int c;
            // TryParse leaves c at 0 for a missing or non-numeric setting, which the floor below
            // turns into 6; for example "4" gives 6 hours and "12" gives 12 hours.
            Int32.TryParse(ConfigurationManager.AppSettings["ScheduledVerify"], out c);
            if (c < 6)
                correctedTime = 6;
            else
                correctedTime = c;

            // The due time is stored as a string of ticks; when the value is absent, the default
            // is DateTime.MinValue.Ticks, which is 0.
            string strDate = (string)RegistryConfigInfo.Instance.GetValue("ScheduleVerifyTime", DateTime.MinValue.Ticks.ToString());
            // An unparsable value also leaves dateticks at 0, the same as DateTime.MinValue.Ticks,
            // so it goes through the same first-run path below.
            long.TryParse(strDate, out dateticks);

            // enter new record
            if (dateticks == DateTime.MinValue.Ticks)
                RegistryConfigInfo.Instance.SetValue("ScheduleVerifyTime", (dateticks = DateTime.Now.AddHours(correctedTime).Ticks).ToString());

            // SessionEnding is a static event, so this handler stays attached for as long as the
            // subscription exists.
            Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(SystemEvents_SessionEnding);
        }
        
        /// <summary>
        /// Releases the tray icon, animation timer, icons, alert window, service objects and
        /// remoting registrar, and aborts the initial-verify thread if one was started. The timer
        /// created in RegisterStatusUpdater is not part of components, which is why it is disposed
        /// separately.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (mNotifyIcon != null)
                    mNotifyIcon.Dispose();

                if (mIconAnimator != null)
                    mIconAnimator.Dispose();

                if (mSysTrayIcons != null)
                {
                    foreach (Icon i in mSysTrayIcons)
                        i.Dispose();
                }

                if (mDesktopAlert != null)
                    mDesktopAlert.Dispose();

                if (components != null)
                    components.Dispose();

                if (mBMUService != null)
                    mBMUService.Dispose();

                if (mBMUServiceController != null)
                    mBMUServiceController.Dispose();

                if (mFSStoreSyncProxyRegistrar != null)
                    mFSStoreSyncProxyRegistrar.Dispose();

                // Abort ends DoInitVerifySyncJobs if it is still sleeping in its wait loop.
                if (mVerifyInitThread != null)
                    mVerifyInitThread.Abort();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Builds the seven-item tray context menu (indexes 0 to 6) with its click handlers, the
        /// icon image list, the service controller, the hourly verify timer and the form's hidden,
        /// borderless, minimized look. The Load handler is attached last. The manager item's
        /// resource text is expected to contain a {0} placeholder, which DoBranding fills with the
        /// product name.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoSyncMonitorShell));
            this.mMenu = new System.Windows.Forms.ContextMenu();
            this.mAboutMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.mShowAlertsMenuItem = new System.Windows.Forms.MenuItem();
            this.mSuspendSyncJobsMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.mOpenManagerMenuItem = new System.Windows.Forms.MenuItem();
            this.mExitMenuItem = new System.Windows.Forms.MenuItem();
            this.mSysTrayIconImageList = new System.Windows.Forms.ImageList(this.components);
            this.mUpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.mIconAnimator = new System.Windows.Forms.Timer(this.components);
            this.mBMUServiceController = new System.ServiceProcess.ServiceController();
            this.mScheduleVerifyTimer = new System.Windows.Forms.Timer( this.components );
            this.SuspendLayout();
            // 
            // mMenu
            // 
            this.mMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mAboutMenuItem,
            this.menuItem1,
            this.mShowAlertsMenuItem,
            this.mSuspendSyncJobsMenuItem,
            this.menuItem2,
            this.mOpenManagerMenuItem,
            this.mExitMenuItem});
            // 
            // mAboutMenuItem
            // 
            this.mAboutMenuItem.Index = 0;
            resources.ApplyResources(this.mAboutMenuItem, "mAboutMenuItem");
            this.mAboutMenuItem.Click += new System.EventHandler(this.mAboutMenuItem_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 1;
            resources.ApplyResources(this.menuItem1, "menuItem1");
            // 
            // mShowAlertsMenuItem
            // 
            this.mShowAlertsMenuItem.Checked = true;
            this.mShowAlertsMenuItem.Index = 2;
            resources.ApplyResources(this.mShowAlertsMenuItem, "mShowAlertsMenuItem");
            this.mShowAlertsMenuItem.Click += new System.EventHandler(this.mShowAlertsMenuItem_Click);
            // 
            // mSuspendSyncJobsMenuItem
            // 
            this.mSuspendSyncJobsMenuItem.Index = 3;
            resources.ApplyResources(this.mSuspendSyncJobsMenuItem, "mSuspendSyncJobsMenuItem");
            this.mSuspendSyncJobsMenuItem.Click += new System.EventHandler(this.mSuspendSyncJobsMenuItem_Click);           
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 4;
            resources.ApplyResources(this.menuItem2, "menuItem2");
            // 
            // mOpenManagerMenuItem
            // 
            this.mOpenManagerMenuItem.DefaultItem = true;
            this.mOpenManagerMenuItem.Index = 5;
            resources.ApplyResources(this.mOpenManagerMenuItem, "mOpenManagerMenuItem");
            this.mOpenManagerMenuItem.Click += new System.EventHandler(this.mOpenManagerMenuItem_Click);
            // 
            // mExitMenuItem
            // 
            this.mExitMenuItem.Index = 6;
            resources.ApplyResources(this.mExitMenuItem, "mExitMenuItem");
            this.mExitMenuItem.Click += new System.EventHandler(this.mExitMenuItem_Click);
            // 
            // mSysTrayIconImageList
            // 
            this.mSysTrayIconImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.mSysTrayIconImageList, "mSysTrayIconImageList");
            this.mSysTrayIconImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // mBMUServiceController
            // 
            this.mBMUServiceController.ServiceName = "AutoSyncService";
            // 
            // mScheduleVerifyTimer
            // 
            this.mScheduleVerifyTimer.Interval = 3600000;
            this.mScheduleVerifyTimer.Tick += new System.EventHandler( this.mScheduleVerifyTimer_Tick );
            // 
            // AutoSyncMonitorShell
            // 
            resources.ApplyResources(this, "$this");
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "AutoSyncMonitorShell";
            this.ShowInTaskbar = false;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.AutoSyncMonitorShell_Load);
            this.ResumeLayout( false );

        }
        #endregion

        #region Properties

        /// <summary>
        /// Last status applied to the tray icon by UpdateSystemTrayIcon; it throws once the form
        /// has been disposed.
        /// </summary>
        public StatusCode Status
        {
            get
            {
                if (this.IsDisposed)
                    throw new ObjectDisposedException("Object Disposed");

                return mStatus;
            }
        }

        /// <summary>
        /// Set by DoUpdate when the command line announces an update.
        /// </summary>
        public bool UpdateAvailable
        {
            get { return this.mUpdateAvailable; }
            set { this.mUpdateAvailable = value; }
        }

        public UpdateVersionItem UpdateVersionItem
        {
            get { return this.mUpdateVersionItem; }
        }

        /// <summary>
        /// Lets other code mark the initial verification as done or pending; DoInitVerifySyncJobs
        /// does nothing while it is true.
        /// </summary>
        public bool RunInitVerify
        {
            get { return this.mbRunInitVerify; }
            set { this.mbRunInitVerify = value; }
        }

        /// <summary>
        /// Throws ObjectDisposedException after disposal, so balloon helpers that go through it
        /// fail fast on a disposed form.
        /// </summary>
        public NotifyIconEx NotifyIcon
        {
            get 
            {
                if (this.IsDisposed)
                    throw new ObjectDisposedException("Object Disposed");

                return this.mNotifyIcon; 
            }
        }

        #endregion

        #region Private Methods

        #region Startups, Initialization, Config

        /// <summary>
        /// Applies the branded font, loads the tray icon strip (branded image, else the resource
        /// image), and caches the product, company, support, error-report and feedback names used
        /// to format messages elsewhere.
        /// </summary>
        private void DoBranding()
        {
            Branding b = Branding.Instance;

            b.SetFont(this);

            Bitmap sysTrayIconBitmap = b.GetImage(Branding.ImageType.SysTrayIcons);
            if (sysTrayIconBitmap == null)
            {
                sysTrayIconBitmap = (Bitmap)resourcesFormStrings.GetObject("AutoSyncSysTrayIcons.Image");
            }
            // The pixel at (1,1) is taken as the background colour and made transparent across the
            // whole strip before it is split into icons.
            Color tansparentColor = sysTrayIconBitmap.GetPixel(1, 1);
            sysTrayIconBitmap.MakeTransparent(tansparentColor);
            // AddStrip splits the bitmap into images of the list's configured image size, so the
            // strip's width must be a multiple of that width.
            this.mSysTrayIconImageList.Images.AddStrip(sysTrayIconBitmap);

            // mProductName is the {0} argument in most balloon, dialog and menu strings, so it
            // must be set before any of them is shown.
            mProductName = b.GetName(Branding.NameType.BMU);
            mCompanyName = b.GetName(Branding.NameType.Company);
            mTechSupportInfo = b.GetName(Branding.URLType.TechSupportInfo);
            mErrorReportEmail = b.GetName(Branding.EmailType.ErrorReport);
            mFeedbackURL = b.GetName(Branding.URLType.Feedback);

            // Fills the menu text's placeholder with the product name; this runs once, so the text
            // is formatted only one time.
            mOpenManagerMenuItem.Text = String.Format(mOpenManagerMenuItem.Text, mProductName);
        }

        public string mProductName;
        private string mCompanyName;
        private string mTechSupportInfo;
        private string mErrorReportEmail;
        private string mFeedbackURL;

        /// <summary>
        /// Reads MonitorShellWindow from the app settings; a missing key leaves the title from the
        /// resources unchanged.
        /// </summary>
        private void SetMonitorShellWindow()
        {
            string shellWindow = ConfigurationManager.AppSettings["MonitorShellWindow"];
            DBG.INFO("Set Monitor Shell Window: " + shellWindow);
            if (shellWindow != null)
                this.Text = shellWindow;
        }

        /// <summary>
        /// Runs once when the hidden form loads. The order matters: registration is checked before
        /// the trial timer, which reads IsRegistered; the tray icon exists before remoting, whose
        /// failure path shows a balloon; and delegates exist before the engine callbacks and the
        /// status timer use them.
        /// </summary>
        private void AutoSyncMonitorShell_Load(object sender, System.EventArgs e)
        {
            DBG.INFO("Beginning initialization");

            DBG.INFO("Setting Registry");
            // Writes the update and uninstall landing URLs into the current user's registry area.
            SetRegistry();

            DBG.INFO("AutoSyncMonitorShell::AutoSyncMonitorShell_Load() - Checking registration");
            // Fills mProductKey, which CheckTimeBomb then reads through IsRegistered.
            CheckRegistration();

            DBG.INFO("Check TimeBomb");
            CheckTimeBomb();

            DBG.INFO("Loading Settings");
            // Also loads the processing rules that PathExist and the verification passes rely on.
            LoadSettings();

            DBG.INFO("Initializing Desktop Alerts");
            InitializeDesktopAlerts();
            
            DBG.INFO("Initializing System Tray icon");
            // The first icon shown is mSysTrayIcons[0], the NotRunning image, until the first
            // status update replaces it.
            InitializeSysTrayIcon();

            DBG.INFO("Initialize remoting");
            InitializeRemoting();

            DBG.INFO("Setting up Message Delegates");
            // Must precede AttachToSyncController and RegisterStatusUpdater, because their
            // callbacks post mDelegateActivityMessage and mDelegateStatusChanged.
            SetUpMessageDelegates();

            DBG.INFO("Attach to sync controller");
            AttachToSyncController();

            DBG.INFO("Registering Status Updater");
            RegisterStatusUpdater();
  
            DBG.INFO("Updating Status");
            // One immediate update sets the icon and tip without waiting for the first one-second
            // tick.
            UpdateStatus();

            DBG.INFO("Register Quit Message");
            RegisterQuitMessage();

            DBG.INFO("Set DeviceHandle event");
            // Reading this.Handle creates the window handle if it does not exist yet, so the
            // device watcher always gets a real handle.
            SetDeviceHandle();

            if (!Convert.ToBoolean(mArgCmd["no_ui"]))
            {
                DBG.INFO("Configure if necessary");
                // May open the first-run configuration wizard and the manager window when no jobs
                // exist yet.
                ConfigureIfNecessary();
            }

            DBG.INFO("Setting up registry monitor");
            // Starts watching the shell-extension registry key on a background thread.
            MonitorRegistry();
            

            // hide this window
            this.Hide();

            // show the monitor if '/silent' not passed
            if (!Convert.ToBoolean(mArgCmd["silent"]) && !Convert.ToBoolean(mArgCmd["no_ui"]))
            {
                // The manager window opens unless either silent or no_ui was passed.
                ShowSyncMonitor();
            }

            // Starts the hourly check against the stored verification due time.
            this.mScheduleVerifyTimer.Enabled = true;

            // Shows the update alert only when the command line says an update is available.
            DoUpdate();

            DBG.INFO("Installing System Hooks");
            // Enables idle back-off if configured; only after this does the status tick poll user
            // input.
            InstallSystemHooks();

            // Called once startup work is complete; mSyncQuatre_Closed calls it again when the
            // main window closes.
            Shell32.FlushMemory();
        }

        /// <summary>
        /// Each call starts a new thread running DoInitScheduledVerify; the field keeps only the
        /// latest one.
        /// </summary>
        private void DoScheduledVerifyInit()
        {
            mScheduledVerifyInitThread = new Thread(new ThreadStart(DoInitScheduledVerify));
            mScheduledVerifyInitThread.Start();
        }

        /// <summary>
        /// Reads the back-off interval, loads the processing rules, and makes sure an anonymous id
        /// exists in the registry.
        /// </summary>
        private void LoadSettings()
        {
            // Falls back to 10 seconds when the BackOff/WaitIntervalSeconds setting is absent.
            this.mBackOffInterval = ConfigManager.Instance.GetSettingInt(
                ConfigManager.ConfigFile.AutoSync, "BackOff", "WaitIntervalSeconds", 10);

            LoadProcessingRulesManager();

            // anonymous id
            string anonymousId = (string)RegistryConfigInfo.Instance.GetValue("AnonymousID", string.Empty);
            // The id is taken first from the registry, then from the config file, and is otherwise
            // a new GUID; whichever applies is written back to the registry, so later runs reuse
            // the same value.
            if (anonymousId == string.Empty)
            {
                anonymousId = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.AutoSync, "User", "AnonymousId", string.Empty);
                if (anonymousId == string.Empty)
                {
                    anonymousId = System.Guid.NewGuid().ToString();
                }
                RegistryConfigInfo.Instance.SetValue("AnonymousID", anonymousId);
            }
        }

        private void LoadProcessingRulesManager()
        {
            // PathToRules must be set before LoadRules; DoSendFeedback later reads the same file
            // through this property.
            Galvilix.DataClad.ProcessingRulesManager.PathToRules = ConfigManager.Instance.AppDataPath("BackupRules.xml");
            Galvilix.DataClad.ProcessingRulesManager.Instance.LoadRules();
        }

        /// <summary>
        /// Opens the first-run wizard only when the engine has zero message-sink controllers and
        /// its status is numerically greater than StatusNotRunning. It then waits one second and
        /// shows the manager window.
        /// </summary>
        public void ConfigureIfNecessary()
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException("AutoSyncMonitorShell");

            StatusCode engineStatus = AutoSyncShell.Instance.Facade.GetEngineStatus();
            DBG.INFO("Engine Status: " + engineStatus.ToString());

            // GetLength(0) of the controller array is the number of jobs the engine currently has.
            int cIDs = AutoSyncShell.Instance.Facade.GetEngineController().EnumMessageSinkControllers().GetLength(0);

            DBG.INFO("Existing Jobs: " + cIDs);

            if (cIDs == 0 && engineStatus > StatusCode.StatusNotRunning)
            {
                ConfigNewProvider(true);
                Thread.Sleep(1000);
                ShowSyncMonitor();
            }
        }

        /// <summary>
        /// Starts DoInitVerifySyncJobs on its own thread and keeps the reference so Dispose can
        /// abort it.
        /// </summary>
        public void DoVerifyInit()
        {
            // move verify job done into separate thread since it's very long (minutes)
            mVerifyInitThread = new Thread(new ThreadStart(DoInitVerifySyncJobs));
            mVerifyInitThread.Start();
        }

        /// <summary>
        /// The object parameter matches the shape of a timer or thread-pool callback; it only posts
        /// DoVerifySyncJobs to the UI thread.
        /// </summary>
        public void DoVerifyInvoke(object state)
        {
            this.BeginInvoke(new MethodInvoker(DoVerifySyncJobs));
        }

        /// <summary>
        /// Polls until the engine has been quiet for longer than mIdleInterval, then posts one
        /// DoVerifySyncJobs call to the UI thread. For example, with the last activity 4 s ago it
        /// sleeps 10 s; the next check sees 14 s, which is over 10 s, so it posts the call and
        /// stops. If mbRunInitVerify is already true, nothing runs.
        /// </summary>
        private void DoInitVerifySyncJobs()
        {

            try
            {
                while (!mbRunInitVerify)
                {
                    DateTime nowT = DateTime.Now;
                    TimeSpan idleSpan = nowT.Subtract(mLastBackupActivity);

                    // 10 seconds
                    if (idleSpan > mIdleInterval)
                    {
                        DBG.INFO("Ready to invoke init Verify...");
                        // BeginInvoke moves the verification onto the form's thread; the loop ends
                        // after this single post.
                        this.BeginInvoke(new MethodInvoker(DoVerifySyncJobs));
                        break;
                    }
                    else
                    {
                        DBG.VERBOSE("Not ready to do init verify: " + idleSpan.ToString());
                        Thread.Sleep(10000);
                    }
                }

            }
            catch (Exception ex)
            {
                DBG.VERBOSE("DoInitVerifySyncJobs: " + ex.ToString());

            }
        }

        /// <summary>
        /// Like ScheduledVerify but without the destination-path filter or the pause between jobs:
        /// every local file-system job whose rule folders all exist has its watcher disabled and is
        /// verified. Called through BeginInvoke or from the menu, it runs on the UI thread.
        /// </summary>
        public void DoVerifySyncJobs()
        {
            try
            {
                if (AutoSyncShell.Instance.Facade.GetEngineStatus() != StatusCode.StatusNotRunning)
                {
                    JobInfo[] jobInfos = AutoSyncShell.Instance.Facade.EnumJobs(ProviderType.LocalFileSystem);
                    foreach (JobInfo jobInfo in jobInfos)
                    {
                        try
                        {
                            if (this.PathExist(jobInfo.Id.ToString()))
                            {
                                AutoSyncShell.Instance.Facade.EnableWatcher(jobInfo.Id, false);
                                AutoSyncShell.Instance.Facade.VerifyJob(jobInfo.Id, false);
                                DBG.INFO("VerifyJob: " + jobInfo.Name);
                            }
                        }
                        catch (Exception ex)
                        {
                            DBG.ERROR("VerifyJob " + jobInfo.Name + ": " + ex.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
            }
            finally
            {
                // Marks the initial verification as done even when enumeration or a job failed.
                mbRunInitVerify = true;
            }
        }

        /// <summary>
        /// Returns true only when the provider's filtered rule set is non-empty and every rule's
        /// literal path exists as a directory; it returns false for no rules and stops at the first
        /// missing path. The rule cache is cleared first so the filter uses the current rules.
        /// </summary>
        private bool PathExist(string instanceID)
        {
            bool bRetVal = false;

            ProcessingRulesHelper.ClearFilteredRuleCache();

            ProcessingRules rules = ProcessingRulesHelper.FilterByProviderID(ProcessingRulesManager.Instance.Rules, instanceID, true);

            foreach (ProcessingRules.ProcessingRuleRow rule in rules.ProcessingRule)
            {
                string path = ProcessingRulesHelper.GetLiteralPathForRow(rule);
                if (LongPathDirectory.Exists(path))
                {
                    bRetVal = true;
                }
                else
                {
                    bRetVal = false;
                    break;
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Uses the Update, Desc, URL and Ver command-line values to show the alert and records the
        /// URL on UpdateVersionItem.
        /// </summary>
        private void DoUpdate()
        {
            if (Convert.ToBoolean(mArgCmd["Update"]))
            {
                ShowUpdateAlert(mArgCmd["Desc"], mArgCmd["URL"], mArgCmd["Ver"]);
                this.UpdateVersionItem.URL = mArgCmd["URL"];
                UpdateAvailable = true;
                DBG.INFO("Update is available: " + mArgCmd["URL"]);
            }
        }

        #endregion

        /// <summary>
        /// Skipped in design mode. Only the pipe I/O exception is caught and reported with a
        /// 30-second warning balloon; any other exception from the registrar propagates out of the
        /// Load handler.
        /// </summary>
        private void InitializeRemoting()
        {
            if (!DesignMode)
            {
                try
                {
                    mFSStoreSyncProxyRegistrar = new FSStoreSyncProxyRegistrar();
                }
                catch (Microsoft.Samples.Runtime.Remoting.Channels.Pipe.PipeIOException e)
                {
                    DBG.ERROR("Unable to register FSStore Proxy (pipe error): " + e.ToString());
                    // The balloon carries Guid.Empty, and mNotifyIcon_BalloonClick ignores empty
                    // ids, so clicking it does nothing.
                    NotifyIcon.ShowBalloon(
                        String.Format(resourcesFormStrings.GetString("BalloonCaptionGartelixProblem.Text"), mProductName),
                        String.Format(resourcesFormStrings.GetString("BalloonMsgGartelixProblem.Text"), mProductName),
                        NotifyIconEx.NotifyInfoFlags.Warning,
                        30000,
                        Guid.Empty);
                }
            }
        }

        /// <summary>
        /// The icon stays invisible while its events, menu and images are set up, and becomes
        /// visible only once it has an icon.
        /// </summary>
        private void InitializeSysTrayIcon()
        {
            mNotifyIcon = new NotifyIconEx();
            mNotifyIcon.Text = ""; // clear out the old text
            mNotifyIcon.Visible = false;
            mNotifyIcon.DoubleClick += new System.EventHandler(mNotifyIcon_DoubleClick);
            mNotifyIcon.BalloonClick +=new NotifyUserHandler(mNotifyIcon_BalloonClick);
            mNotifyIcon.ContextMenu = mMenu;
            BuildSysTrayIconList();
            mNotifyIcon.Icon = mSysTrayIcons[0];
            mNotifyIcon.Visible = true;
        }

        /// <summary>
        /// Adds the embedded bitmap strip to the image list and then converts every image in the
        /// list, including the strip added by DoBranding, into an Icon.
        /// </summary>
        private void BuildSysTrayIconList()
        {
            Assembly thisExecutable = Assembly.GetExecutingAssembly();
            // for some reason the sysTrayIcon.bmp file needed to be modified
            // to initially have a transparent color as the first color in the
            // color palette
            Stream bitmapStream = thisExecutable.GetManifestResourceStream("Gartelix.Client.AutoSync.SysTrayIcons.bmp");
            // As in DoBranding, the colour at pixel (1,1) is treated as the background and made
            // transparent.
            Bitmap sysTrayIconBitmap = new Bitmap(bitmapStream);
            Color tansparentColor = sysTrayIconBitmap.GetPixel(1, 1);
            sysTrayIconBitmap.MakeTransparent(tansparentColor);
            // The Bitmap was built from this stream, so the stream is closed only after the bitmap
            // has been made transparent.
            bitmapStream.Close();

            this.mSysTrayIconImageList.Images.AddStrip(sysTrayIconBitmap);

            // The array length equals the total number of images from both strips.
            this.mSysTrayIcons = new Icon[mSysTrayIconImageList.Images.Count];
            for (int i=0; i < mSysTrayIconImageList.Images.Count; i++)
            {
                mSysTrayIcons[i] = System.Drawing.Icon.FromHandle(((Bitmap)this.mSysTrayIconImageList.Images[i]).GetHicon());
            }
        }


        /// <summary>
        /// Copies the tray menu's alert check state into the main window, if one is open.
        /// </summary>
        public void SetMainMenuDesktopAlerts()
        {
            if (mGartelixMain != null)
                mGartelixMain.UpdateShowAlertsCheck(mShowAlertsMenuItem.Checked);
        }

        /// <summary>
        /// The ShowDesktopAlerts setting defaults to True; the alert window is created in either
        /// case, and the menu check only mirrors the stored choice.
        /// </summary>
        private void InitializeDesktopAlerts()
        {
            //show desktop alerts (if prefs say so)
            mShowAlertsMenuItem.Checked = Convert.ToBoolean(AutoSyncShell.Instance.UserSettings.GetSettingStr("Behavior", "ShowDesktopAlerts", bool.TrueString));
            // Requires that no alert window exists yet; the Closed handler below turns alerts off
            // when the user closes it.
            CreateDesktopAlertWindow();
        }

        private void CreateDesktopAlertWindow()
        {
            Trace.Assert(mDesktopAlert == null);
            mDesktopAlert = new NotificationForm();
            mDesktopAlert.Closed += new System.EventHandler(mDesktopAlert_Closed);
        }

        /// <summary>
        /// The watcher receives this form's window handle; its Notify event is routed to
        /// mDeviceWatcher_Notify.
        /// </summary>
        private void SetDeviceHandle()
        {
            mDeviceWatcher = new DeviceEventWatcher();
            mDeviceWatcher.Notify += new DeviceEventHandler(mDeviceWatcher_Notify);
            mDeviceWatcher.AssignHandle(this.Handle);
        }

        /// <summary>
        /// Registers both names system-wide; DefWndProc compares incoming messages with the
        /// returned ids.
        /// </summary>
        private void RegisterQuitMessage()
        {
            sQuitGartelixMessage = User32.RegisterWindowMessage(@"QuitGartelixAutoSync");
            sOpenGartelixMessage = User32.RegisterWindowMessage(@"OpenGartelixAutoSync");
        }

        #region Method that tell user a suggestion to close the main windows
        /// <summary>
        /// Shows a 10-second tip balloon tagged mCloseMainWindowId, unless RemindCloseMainWindow in
        /// the shared config is False. Clicking it closes the main window and stores False, so the
        /// tip stops appearing.
        /// </summary>
        public void SuggestCloseMainWindow()
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
             bool remindCloseMainWindow = Convert.ToBoolean(
                 ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Shared, "Behavior", "RemindCloseMainWindow", bool.TrueString));
            
            if (remindCloseMainWindow)
            {
            NotifyIcon.ShowBalloon(resourcesFormStrings.GetString("BalloonCaptionDidYouKnow.Text"),
                String.Format(resourcesFormStrings.GetString("BalloonMsgDidYouKnow.Text"), mProductName),
                NotifyIconEx.NotifyInfoFlags.Info,
                10000,
                mCloseMainWindowId);
            }
        }
        #endregion

        #region Backup Serivce Section
            #region IConnectionResponder Members

            /// <summary>
            /// Creates and starts the service wrapper, then attaches handlers to every existing
            /// message sink. It subscribes to OnMessageSinkAdded before enumerating, so sinks
            /// created later are handled by mEngineController_OnMessageSinkAdded.
            /// </summary>
            private void AttachToSyncController()
            {
                // The service name is read from the Gartelix.Server.ServiceInternalName app
                // setting.
                mBMUService = new BMUService(ConfigurationManager.AppSettings.Get("Gartelix.Server.ServiceInternalName"));
                mBMUService.DoOnStart();

                Trace.Assert(AutoSyncShell.Instance.Facade.GetEngineController() != null);

                // set up to watch for new message sinks
                AutoSyncShell.Instance.Facade.GetEngineController().OnMessageSinkAdded += new MessageSinksChangedHandler(mEngineController_OnMessageSinkAdded);
                IMessageSinkController[] controllers = AutoSyncShell.Instance.Facade.GetEngineController().EnumMessageSinkControllers();

                foreach (IMessageSinkController c in controllers)
                {
                    this.AddMessageSinkController(c);
                }
            }

            /// <summary>
            /// Writes two landing-page URLs under the user's registry base so they can be read from
            /// the registry.
            /// </summary>
            private void SetRegistry()
            {
                string url = Landing.LandingURL(Landing.PageType.Update);

                mRegistry.SetValue(Registry.Users, mRegistry.UsersRegistryBase, "updateURL", url);
                DBG.INFO("updateURL = " + url);

                url = Landing.LandingURL(Landing.PageType.Uninstall);
                mRegistry.SetValue(Registry.Users, mRegistry.UsersRegistryBase, "uninstallURL", url);
                DBG.INFO("uninstallURL = " + url);
            }

            /// <summary>
            /// Does nothing when registered or when a trial timer already exists. Without a timer
            /// it creates one: 31 days when FirstTimeConfig is false, or 0 days (already expired)
            /// when FirstTimeConfig is true.
            /// </summary>
            private void CheckTimeBomb()
            {
                if (IsRegistered())
                {
                    DBG.INFO("AutoSyncMonitorShell::CheckTimeBomb() - Software is registered");
                    return;
                }

                if (!TimeBomb.TimeBombExists())
                {
                    // set the timebomb if we are not first time config and no timebomb
                    if (!FirstTimeConfig)
                    {
                        TimeBomb.CreateRegistryTimeBomb(31);
                        DBG.INFO(" AutoSyncMonitorShell::CheckTimeBomb() - No TimeBomb found, no backup plans found, set to expire in " + 31 + " days");
                    }
                    else
                    {
                        // may have been tampered
                        TimeBomb.CreateRegistryTimeBomb(0);
                        DBG.INFO(" AutoSyncMonitorShell::CheckTimeBomb() - No TimeBomb found, someone tinkered with it, expire the software");
                    }
                }
            }

            //*******************
            // Engine Notifications
            //*******************
            #region Engine Notifications
                private void mEngineController_OnMessageSinkAdded(object sender, MessageSinksChangedEventArgs args)
                {
                    // get the message sink
                    IMessageSinkController controller = AutoSyncShell.Instance.Facade.GetEngineController().GetMessageSinkControllerById(args.MessageSinkId);

                    // Looks up the new sink by the id in the event arguments and attaches the same
                    // handlers as existing sinks get.
                    AddMessageSinkController(controller);
                }
            #endregion

            //*******************
            // Async MSNotificiations
            //*******************

            private void AddMessageSinkController(IMessageSinkController controller)
            {
                // he's our new friend, let's see the things he can do
                controller.OnProcessingFinish += new ProcessingEventHandler(MessageSinkController_OnProcessingFinish);
                // Each call adds handlers again, so calling this twice for the same controller
                // would deliver every event twice.
                controller.OnNotifyUser += new MessageSinkControllerNotifyUserHandler(MessageSinkController_OnNotifyUser);
            }

            //*******************
            // Async MSController
            //*******************
            #region Async MSController
                private void MessageSinkController_OnProcessingFinish(object sender, ProcessingEventArgs args)
                {
                    // Runs on the engine's callback thread, so the UI culture is set here for the
                    // resource strings below to be localized.
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
                    try
                    {
                        // The sender must be the message-sink controller; its name goes into every
                        // message.
                        IMessageSinkController controller = (IMessageSinkController)sender;

                        // Successful results become a desktop-alert message; ResultCantProcess is
                        // only logged; every other result becomes a failure message.
                        if (args.Result == ResultCode.ResultOk)
                        {
                            StringBuilder builder = new StringBuilder();

                            // A sent file gives "SentTo"; synchronisation gives a job-statistics
                            // message when a finished sync job carries SyncPairStats, and
                            // otherwise "SynchedFor". Other action types leave the builder empty.
                            if (args.ActionType == ProcessingEventArgs.ActionTypes.AtSent)
                                builder.AppendFormat(resourcesFormStrings.GetString("SentTo.Text"), args.File, controller.GetName());
                            else if (args.ActionType == ProcessingEventArgs.ActionTypes.AtSynchronized)
                            {
                                object dataObj = args.GetAttachObject();
                                if (dataObj != null && dataObj is FileCopySyncInfo)
                                {
                                    FileCopySyncInfo info = (FileCopySyncInfo)dataObj;
                                    if (info.SyncType == FileCopySyncInfo.FCS_SyncTypes.FST_SyncJobFinhished)
                                    {
                                        object obj = info.GetAttachObject();
                                        if (obj != null && obj is SyncPairStats)
                                        {
                                            SyncPairStats stats = (SyncPairStats)obj;
                                            // Used only when the attached FileCopySyncInfo reports
                                            // that the job finished and carries a SyncPairStats
                                            // object; without stats the builder stays empty.
                                            builder.AppendFormat(resourcesFormStrings.GetString("SyncStats.Text"), stats.ToStringBuilder().ToString(), controller.GetName());
                                        }
                                    }
                                    else
                                    {
                                        builder.AppendFormat(resourcesFormStrings.GetString("SynchedFor.Text"), args.File, controller.GetName());
                                    }
                                }
                                else
                                {
                                    builder.AppendFormat(resourcesFormStrings.GetString("SynchedFor.Text"), args.File, controller.GetName());
                                }
                            }


                            // With a file name, the message is posted only if that file still
                            // exists; with no file name it is always posted, even when empty.
                            if (!string.IsNullOrEmpty(args.File))
                            {
                                if (File.Exists(args.File))
                                {
                                    object[] parms = { builder.ToString() };
                                    DBG.VERBOSE(builder.ToString());
                                    // Posts to the UI thread, where ActivityMessage passes the
                                    // text to the desktop alert.
                                    this.BeginInvoke(this.mDelegateActivityMessage, parms);
                                }
                            }
                            else
                            {
                                object[] parms = { builder.ToString() };
                                DBG.VERBOSE(builder.ToString());
                                this.BeginInvoke(this.mDelegateActivityMessage, parms);
                            }


                        }
                        else if (args.Result == ResultCode.ResultCantProcess)
                        {
                            DBG.VERBOSE("Nothing to do for " + Path.GetFileName(args.File));
                        }
                        else
                        {
                            // Failure messages use only the file name; like success messages, they
                            // are posted only when the file still exists.
                            StringBuilder builder = new StringBuilder();
                            builder.AppendFormat(resourcesFormStrings.GetString("BackUpFailed.Text"), Path.GetFileName(args.File), controller.GetName());
                            if (!string.IsNullOrEmpty(args.File) && File.Exists(args.File))
                            {
                                object[] parms = { builder.ToString() };
                                DBG.VERBOSE(builder.ToString());
                                this.BeginInvoke(this.mDelegateActivityMessage, parms);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        DBG.VERBOSE("AutoSyncMonitorShell::MessageSinkController_OnProcessingFinish() - " + e.ToString());
                    }
                }

                /// <summary>
                /// Maps the notification level to a balloon icon and timeout: info 5 s, warning 10
                /// s, error 0, and auto-clear error 0 tagged with the sink id. An unlisted level
                /// keeps flags 0 and 5 s. A notification with a URL is tagged mGoUrlId instead, so
                /// clicking opens the URL.
                /// </summary>
                private void MessageSinkController_OnNotifyUser(object sender, NotifyUserEventArgs args)
                {
                    bool autoClear = false;
                    Galvilix.Utility.NotifyIconEx.NotifyInfoFlags flags = 0;
                    int timeout = 5000;

                    switch (args.Flag)
                    {
                        case NotifyUserEventArgs.NotifyUserFlag.NotifyInfo:
                            flags = NotifyIconEx.NotifyInfoFlags.Info;
                            break;

                        case NotifyUserEventArgs.NotifyUserFlag.NotifyWarning:
                            flags = NotifyIconEx.NotifyInfoFlags.Warning;
                            timeout = 10000;
                            break;

                        case NotifyUserEventArgs.NotifyUserFlag.NotifyError:
                            timeout = 0;
                            flags = NotifyIconEx.NotifyInfoFlags.Error;
                            break;

                        case NotifyUserEventArgs.NotifyUserFlag.NotifyErrorAutoClear:
                            autoClear = true;
                            timeout = 0;
                            flags = NotifyIconEx.NotifyInfoFlags.Error;
                            break;
                    }

                    // When a URL is present it takes precedence, and the auto-clear tag is not
                    // applied.
                    if (args.Url.Length > 0)
                    {
                        this.mLastGoUrl = args.Url;

                        NotifyIcon.ShowBalloon(
                            args.Caption,
                            args.Message,
                            flags,
                            timeout,
                            mGoUrlId
                            );
                    }
                    else
                    {
                        // An auto-clear balloon carries the sink id, which BalloonClick does not
                        // recognise, so clicking it opens the manager window; other balloons carry
                        // Guid.Empty and ignore clicks.
                        NotifyIcon.ShowBalloon(
                            args.Caption,
                            args.Message,
                            flags,
                            timeout,
                            (autoClear ? ((IMessageSinkController)sender).GetMessageSinkId() : Guid.Empty));
                    }
                }

                /// <summary>
                /// These delegates must exist before engine callbacks or the status timer post
                /// them.
                /// </summary>
                private void SetUpMessageDelegates()
                {
                    mDelegateActivityMessage = new DelegateUpdateString(this.ActivityMessage);
                    mDelegateStatusChanged = new DelegateUpdateStatus(this.UpdateStatus);
                    mDelegateLaunchWizard = new DelegateLaunchWizard(this.LaunchWizard);
                }

                /// <summary>
                /// UI-thread target of mDelegateActivityMessage; throws after disposal.
                /// </summary>
                public void ActivityMessage(string s)
                {
                    if (this.IsDisposed)
                        throw new ObjectDisposedException("Object Disposed");

                    this.DoDesktopAlert(s);
                }

                /// <summary>
                /// Target of mDelegateLaunchWizard; always runs the wizard in first-time mode.
                /// </summary>
                private void LaunchWizard()
                {
                    ConfigNewProvider(true);
                }

                /// <summary>
                /// Sets the alert text only when the alert window exists and the main window is
                /// either closed or not in the foreground. Both the missing-window case and the
                /// main-window-in-front case reach the log line.
                /// </summary>
                public void DoDesktopAlert(string s)
                {
                    if (this.IsDisposed)
                        throw new ObjectDisposedException("Object Disposed");

                    if (mDesktopAlert != null)
                    {
                        if (mGartelixMain == null || (Shell32.GetForegroundWindow() != mGartelixMain.Handle))
                        {
                            mDesktopAlert.Message = s;
                            return;
                        }
                    }
                    DBG.VERBOSE("mDesktopAlert is null");
                }

                /// <summary>
                /// Closing the alert window counts as turning alerts off: the menu check and the
                /// main window are updated, False is saved, and the window is disposed and cleared
                /// so DoShowAlerts can create a new one.
                /// </summary>
                private void mDesktopAlert_Closed(object sender, System.EventArgs e)
                {
                    mShowAlertsMenuItem.Checked = false;
                    if (mGartelixMain != null)
                        mGartelixMain.UpdateShowAlertsCheck(false);
                    AutoSyncShell.Instance.UserSettings.SaveSettingStr("Behavior", "ShowDesktopAlerts", false.ToString());
                    Trace.Assert(mDesktopAlert != null);
                    mDesktopAlert.Dispose();
                    mDesktopAlert = null;
                }

            #endregion
            #region Message Update Status
                /// <summary>
                /// Replaces the timer object that InitializeComponent stored in mIconAnimator with
                /// a new one that ticks every second; Dispose frees this new one explicitly.
                /// </summary>
                private void RegisterStatusUpdater()
                {
                    mIconAnimator = new System.Windows.Forms.Timer();
                    mIconAnimator.Interval = 1000;
                    mIconAnimator.Tick +=new EventHandler(mIconAnimator_Tick);
                    mIconAnimator.Start();
                }

                /// <summary>
                /// Every second it polls user input when back-off is on and posts a status refresh
                /// to the message queue. The InvalidOperationException catch covers posting before
                /// the window handle exists.
                /// </summary>
                private void mIconAnimator_Tick(object sender, System.EventArgs e)
                {
                    if (mEnableBackoff)
                        CheckForUserInput();
                    {
                        try
                        {
                            this.BeginInvoke(this.mDelegateStatusChanged);
                        }
                        catch (InvalidOperationException)
                        {
                            // don't know why but it's common:
                            // "Invoke or BeginInvoke cannot be called on a control
                            // until the window handle has been created."
                            // just ignore since we should be shutting down
                        }
                    }
                }

                /// <summary>
                /// GetLastInputInfo returns the tick count of the latest input. A new tick value
                /// means fresh input, so mLastUserActivity becomes the current time, which can be
                /// up to one tick interval after the actual input.
                /// </summary>
                private void CheckForUserInput()
                {
                    // work around problem where mLastUserInputInfo says there's been input
                    // only once at program start
                    if (User32.GetLastInputInfo(out mLastUserInputInfo))
                    {
                        if (mLastUserInputInfo.dwTime != mLastUserActivityTickCount)
                        {
                            mLastUserActivityTickCount = mLastUserInputInfo.dwTime;
                            mLastUserActivity = DateTime.Now;
                        }
                    }
                    else
                    {
                        DBG.WARNING("User32.GetLastInputInfo failed");
                    }
                }

                /// <summary>
                /// Combines engine and sink states into one status and feeds it to the tray icon.
                /// It also pushes a new back-off deadline when that changes and records backup
                /// activity for DoInitVerifySyncJobs.
                /// </summary>
                private void UpdateStatus()
                {
                    if (this.IsDisposed)
                    {
                        DBG.WARNING("UpdateStatus called after disposed.");
                        return;
                    }

                    try
                    {
                        if (mEnableBackoff)
                        {
                            // Example: with the main window inactive, last input at 12:00:00 and a
                            // 10 s interval, the deadline is 12:00:10; it is written only if it
                            // differs from the previous one.
                            DateTime backoff = CalculateBackOffTime();

                            if (backoff != mLastBackOffTime)
                            {
                                SetBackOffTime(backoff);
                                mLastBackOffTime = backoff;
                            }
                        }

                        StatusCode engineStatus = AutoSyncShell.Instance.Facade.GetEngineController().GetStatus();

                        // The engine's own status is expected to carry no working bits; those come
                        // only from the sinks.
                        Trace.Assert((engineStatus & StatusCode.StatusWorking) == 0);

                        // Only an idle engine is refined by its sinks. The global-code field and
                        // the working bits are each compared as integers, and the larger sink
                        // value replaces that part of the combined status, so the result holds the
                        // highest of each part across all sinks.
                        if (engineStatus == StatusCode.StatusIdle)
                        {
                            StatusCode msStatus;
                            foreach (IMessageSinkController c in AutoSyncShell.Instance.Facade.GetEngineController().EnumMessageSinkControllers())
                            {
                                msStatus = c.GetStatus();
                                if ((msStatus & StatusCode.StatusGlobalCode) > (engineStatus & StatusCode.StatusGlobalCode))
                                {
                                    engineStatus &= StatusCode.StatusWorking;
                                    engineStatus |= (msStatus & StatusCode.StatusGlobalCode);
                                }
                                if ((msStatus & StatusCode.StatusWorking) > (engineStatus & StatusCode.StatusWorking))
                                {
                                    engineStatus &= StatusCode.StatusGlobalCode;
                                    engineStatus |= (msStatus & StatusCode.StatusWorking);
                                }
                            }
                        }

                        // Only these exact combined values count as backup activity; a status with
                        // extra bits set does not refresh the timestamp.
                        if (engineStatus == StatusCode.StatusPending
                            || engineStatus == StatusCode.StatusVerifying
                            || engineStatus == StatusCode.StatusProgress)
                        {
                            mLastBackupActivity = DateTime.Now;
                        }

                        UpdateSystemTrayIcon(engineStatus);

                    }
                    catch (Exception e)
                    {
                        DBG.ERROR(e.ToString());
                    }
                }
            #endregion

                /// <summary>
                /// Back-off is enabled only by the EnableBackOff setting; setting cbSize here is
                /// what makes later GetLastInputInfo calls valid.
                /// </summary>
                private void InstallSystemHooks()
                {
                    if (ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.AutoSync, "Behavior", "EnableBackOff", bool.FalseString) == bool.TrueString)
                    {
                        this.mLastUserInputInfo.cbSize = (uint)Win32LastInputInfo.SizeOf;
                        mEnableBackoff = true;
                    }
                }

                /// <summary>
                /// Returns DateTime.MinValue while the main window is active, meaning no back-off;
                /// otherwise it returns the last input time plus mBackOffInterval seconds.
                /// </summary>
                private DateTime CalculateBackOffTime()
                {
                    if (this.mGartelixMain != null)
                    {
                        if (this.mGartelixMain.IsActive)
                        {
                            return DateTime.MinValue;
                        }
                        else
                        {
                            return this.mLastUserActivity.AddSeconds(this.mBackOffInterval);
                        }
                    }
                    else
                    {
                        return this.mLastUserActivity.AddSeconds(this.mBackOffInterval);
                    }
                }

                private void SetBackOffTime(DateTime backOffUntil)
                {
                    // MinValue is written as 0; any other deadline is written as its tick count.
                    BackedOff.Instance.BackOffTime = (backOffUntil == DateTime.MinValue ? 0 : backOffUntil.Ticks);
                }

                /// <summary>
                /// Acts only when the status differs from the last one applied. The error bit wins
                /// over everything; otherwise the global code selects the icon and tooltip.
                /// Shutdown and unlisted codes keep the current icon, but mStatus is still updated,
                /// so the same status is not processed again.
                /// </summary>
                private void UpdateSystemTrayIcon(StatusCode status)
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
                    // The status timer and BeginInvoke deliver this call on the UI thread; the
                    // assertion checks that.
                    Trace.Assert(!this.InvokeRequired, "Updating UI on a wrong thread");
                    if (status != mStatus)
                    {
                        mStatus = status;

                        Icon icon = null;
                        string tip = "";

                        if ((status & StatusCode.StatusError) == StatusCode.StatusError)
                        {
                            icon = mSysTrayIcons[(int)IconAnimationState.Error];
                            tip = resourcesFormStrings.GetString("ErrorOccured.Text");
                        }
                        else
                        {
                            switch (status & StatusCode.StatusGlobalCode)
                            {
                                case StatusCode.StatusShutdown:
                                default:
                                    break;

                                case StatusCode.StatusNotRunning:
                                    icon = mSysTrayIcons[(int)IconAnimationState.NotRunning];
                                    tip = String.Format(resourcesFormStrings.GetString("GartelixNotRunning.Text"), mProductName);
                                    break;

                                case StatusCode.StatusIdle:
                                    icon = mSysTrayIcons[(int)IconAnimationState.Idle];
                                    tip = resourcesFormStrings.GetString("SyncUpToDate.Text");
                                    break;

                                case StatusCode.StatusPaused:
                                    // Paused shares the not-running image and differs only in its
                                    // tooltip text.
                                    icon = mSysTrayIcons[(int)IconAnimationState.NotRunning];
                                    tip = String.Format(resourcesFormStrings.GetString("GartelixSuspended.Text"), mProductName);
                                    break;

                                case StatusCode.StatusPending:
                                    icon = mSysTrayIcons[(int)IconAnimationState.Pending];
                                    tip = resourcesFormStrings.GetString("SyncPending.Text");
                                    break;

                                case StatusCode.StatusProgress:
                                    icon = mSysTrayIcons[(int)IconAnimationState.Running];
                                    tip = resourcesFormStrings.GetString("SyncInProgress.Text");
                                    break;
                            }
                        }

                        if (icon != null)
                        {
                            mNotifyIcon.Icon = icon;
                            mNotifyIcon.Text = tip;
                        }
                    }
                }

                /// <summary>
                /// Shows a 10-second info balloon with Guid.Empty, so clicking it has no effect.
                /// </summary>
                public void ShowCloseWindowMessage()
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
                    string message = String.Format(resourcesFormStrings.GetString("CloseWindowMessage.Text"), mProductName);
                    string caption = String.Format(resourcesFormStrings.GetString("CloseWindowCaption.Text"), mProductName);

                    this.NotifyIcon.ShowBalloon(caption, message,NotifyIconEx.NotifyInfoFlags.Info, 10000, Guid.Empty);
                }
            #endregion
        #region Icon Bubble Click
        /// <summary>
        /// Dispatches on the balloon's tag: expired message does nothing, close-window tip closes
        /// the main window, verify runs a full verification, go-URL opens the saved link, and any
        /// other non-empty id opens the manager window. Guid.Empty is ignored.
        /// </summary>
        private void mNotifyIcon_BalloonClick(object sender, NotifyIconExOnClickBalloonArgs e)
        {
            Guid balloonMsgId = e.EventId;

            if (balloonMsgId != Guid.Empty)
            {
                if (balloonMsgId == this.mExpiredMessageId)
                {
                    return;
                }
                else if (balloonMsgId == this.mCloseMainWindowId)
                {
                    if (this.mGartelixMain != null)
                    {
                        this.mGartelixMain.Close();
                        // The reminder is turned off only when there was a main window to close.
                        ConfigManager.Instance.SaveSettingStr(ConfigManager.ConfigFile.Shared, "Behavior", "RemindCloseMainWindow", bool.FalseString);
                    }
                }
                else if (balloonMsgId == this.mDoVerifyId)
                {
                    // verify sync plans
                    try
                    {
                        AutoSyncShell.Instance.Facade.Verify();
                    }
                    catch (Exception ex)
                    {
                        DBG.ERROR(ex.ToString());
                    }
                }
                else if (balloonMsgId == this.mGoUrlId)
                {
                    try
                    {
                        // The URL is cleared only after the browser launch returns; on an
                        // exception it stays for the next click.
                        InternetBrowser.LaunchBrowser(this.mLastGoUrl);
                        this.mLastGoUrl = string.Empty;
                    }
                    catch (Exception ex)
                    {
                        DBG.ERROR(ex.ToString());
                    }
                }
                else
                {
                    try
                    {
                        this.ShowSyncMonitor();
                    }
                    catch (ObjectDisposedException ex)
                    {
                        DBG.ERROR(ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Double-clicking the icon opens or restores the manager window; an
        /// ObjectDisposedException is only logged.
        /// </summary>
        private void mNotifyIcon_DoubleClick(object sender, System.EventArgs e)
        {
            try
            {
                this.ShowSyncMonitor();
            }
            catch (ObjectDisposedException ex)
            {
                DBG.ERROR(ex.ToString());
            }
        }
        #endregion

        #region ContextMenu Methods

        #region Verify
        /// <summary>
        /// Runs the full verification synchronously on the UI thread.
        /// </summary>
        private void mVerifySyncJobsMenuItem_Click(object sender, System.EventArgs e)
        {
            DoVerifySyncJobs();
        }
        #endregion
        #region  Start/stop/service methods
        /// <summary>
        /// Returns true if the service is already running or reaches Running after being started.
        /// It polls every 2 s while the state is StartPending and blocks the calling thread for
        /// that time; any exception is logged and the result is false.
        /// </summary>
        private bool DoStartService()
        {
            bool ret = false;
            try
            {
                mBMUServiceController.Refresh();

                if (mBMUServiceController.Status == ServiceControllerStatus.Running)
                {
                    ret = true;
                }
                else
                {
                    DBG.INFO("BMUMonitorShell::DoStartService() - Starting service");
                    mBMUServiceController.Start();

                    do
                    {
                        DBG.INFO("BMUMonitorShell::DoStartService() - Waiting for Service to start...");
                        System.Threading.Thread.Sleep(2000);
                        mBMUServiceController.Refresh();
                    }
                    while (mBMUServiceController.Status == ServiceControllerStatus.StartPending);

                    if (mBMUServiceController.Status == ServiceControllerStatus.Running)
                    {
                        ret = true;
                        DBG.INFO("BMUMonitorShell::DoStartService() - Service started");
                    }
                    else
                    {
                        DBG.ERROR("BMUMonitorShell::DoStartService() - Failed to start service");
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("BMUMonitorShell::DoStartService() - " + e.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Mirror of DoStartService: true if already stopped or if it reaches Stopped after polling
        /// every 2 s during StopPending.
        /// </summary>
        private bool DoStopService()
        {
            bool ret = false;
            try
            {
                mBMUServiceController.Refresh();

                if (mBMUServiceController.Status == ServiceControllerStatus.Stopped)
                {
                    ret = true;
                }
                else
                {
                    mBMUServiceController.Stop();
                    do
                    {
                        DBG.INFO("Waiting for Service to stop...");
                        System.Threading.Thread.Sleep(2000);
                        mBMUServiceController.Refresh();
                    }
                    while (mBMUServiceController.Status == ServiceControllerStatus.StopPending);

                    if (mBMUServiceController.Status == ServiceControllerStatus.Stopped)
                    {
                        ret = true;
                        DBG.INFO("Service stopped");
                    }
                    else
                    {
                        DBG.ERROR("Failed to stop service");
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR(e.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Calls Stop without checking the current state; ServiceController.Stop throws when the
        /// service is not running, and that exception is only logged here.
        /// </summary>
        public void DoOnStop()
        {
            try
            {
                DBG.INFO("Stopping service");
                mBMUServiceController.Stop();

                do
                {
                    DBG.INFO("Waiting for Service to stop...");
                    System.Threading.Thread.Sleep(2000);
                    mBMUServiceController.Refresh();
                }
                while (mBMUServiceController.Status == ServiceControllerStatus.StopPending);

                if (mBMUServiceController.Status == ServiceControllerStatus.Stopped)
                {
                    return;
                }
                else
                {
                    DBG.ERROR("Failed to stop service");
                }
            }
            catch (Exception e)
            {
                DBG.ERROR(e.ToString());
            }
        }

        /// <summary>
        /// Starts without checking the current state and polls every 2 s while the state is
        /// StartPending; failures are logged, not returned.
        /// </summary>
        public void DoOnStart()
        {
            try
            {
                DBG.INFO("Starting service");
                mBMUServiceController.Start();
                do
                {
                    DBG.INFO("Waiting for Service to start...");
                    System.Threading.Thread.Sleep(2000);
                    mBMUServiceController.Refresh();
                }
                while (mBMUServiceController.Status == ServiceControllerStatus.StartPending);

                if (mBMUServiceController.Status == ServiceControllerStatus.Running)
                {
                    return;
                }
                else
                {
                    DBG.ERROR("Failed to start service");
                }
            }
            catch (Exception e)
            {
                DBG.ERROR(e.ToString());
            }
        }
        #endregion
        #region About
        private void mAboutMenuItem_Click(object sender, System.EventArgs e)
        {
            DoAbout();
        }

        /// <summary>
        /// mAbout is set only during the modal ShowDialog, so a request that arrives while it is
        /// open reactivates it; the using block disposes the dialog before the field is cleared.
        /// </summary>
        public void DoAbout()
        {
            if (mAbout != null)
            {
                mAbout.Activate();
                mAbout.Show();
            }
            else
            {
                using (mAbout = new AboutBox())
                {
                    mAbout.ShowDialog();
                }
                mAbout = null;
            }
        }
        #endregion
        #region Feedback
        private void mSendFeedbackMenuItem_Click(object sender, System.EventArgs e)
        {
            DoSendFeedback();
        }

        /// <summary>
        /// Attaches each job instance XML, the processing rules file and a copy of the current UI
        /// log to a feedback report, each in its own try so one missing piece does not stop the
        /// others. It then submits the report if the user confirms and writes a compressed local
        /// file when submission fails.
        /// </summary>
        public void DoSendFeedback()
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
            if (mFeedbackForm != null)
            {
                if (mFeedbackForm.WindowState == FormWindowState.Minimized)
                    mFeedbackForm.WindowState = FormWindowState.Normal;
                mFeedbackForm.Activate();
                mFeedbackForm.Show();
            }
            else
            {
                using (mFeedbackForm = new FeedbackForm())
                {
                    try
                    {
                        // adds in our currently existing jobs
                        foreach (string instanceFile in Directory.GetFiles(ConfigManager.Instance.PathToConfig("instances"), "*.xml"))
                        {
                            using (StreamReader instanceReader = new StreamReader(instanceFile))
                            {
                                mFeedbackForm.AddInfo("Instance " + Path.GetFileNameWithoutExtension(instanceFile), instanceReader.ReadToEnd());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        DBG.ERROR(e.ToString());
                    }

                    try
                    {
                        using (StreamReader rulesReader = new StreamReader(ProcessingRulesManager.PathToRules))
                        {
                            mFeedbackForm.AddInfo("Processing Rules", rulesReader.ReadToEnd());
                        }
                    }
                    catch (Exception e)
                    {
                        DBG.ERROR(e.ToString());
                    }

                    try
                    {
                        // The current log is copied to a temp file and read from there; the temp
                        // copy is deleted after reading.
                        string tempLog = Path.GetTempFileName();

                        File.Copy(
                                    Path.Combine(
                                    ConfigManager.Instance.AppDataPath("logs"),
                                    RollingTextWriterTraceListener.CurrentLogFileName(Path.GetFileName(Application.ExecutablePath) + ".log", DateTime.Now)),
                                    tempLog, true);

                        using (StreamReader logReader = new StreamReader(tempLog))
                        {
                            mFeedbackForm.AddInfo("UI Log", logReader.ReadToEnd());
                        }
                        File.Delete(tempLog);
                    }
                    catch (Exception e)
                    {
                        DBG.ERROR(e.ToString());
                    }

                    try
                    {
                        // Submission happens only when the dialog returns OK; any exception here,
                        // from the dialog or the submit, leads to the local fallback below.
                        if (mFeedbackForm.ShowDialog() == DialogResult.OK)
                        {
                            Cursor.Current = Cursors.WaitCursor;
                            ErrorReport report = mFeedbackForm.Report;
                            report.Submit();
                            Cursor.Current = Cursors.Default;
                            MessageBox.Show(this, resourcesFormStrings.GetString("MessageBoxTextFeedbackThanks.Text"), resourcesFormStrings.GetString("MessageBoxCaptionFeedbackThanks.Text"));
                        }
                    }
                    catch (Exception e)    // problem sending email
                    {
                        // If submission fails, the report is saved under LogDir as "Gartelix-"
                        // plus year, month and day, unpadded: month 3, day 5 ends in "-3-5.log".
                        // When that name exists, .1 to .99 are tried; if all are taken, the .99
                        // name is used and File.CreateText overwrites it.
                        DateTime nowT = DateTime.Now;
                        // The base name is the LogDir path plus the Gartelix prefix, to which the
                        // date parts are appended.
                        string dir = Path.Combine(ConfigManager.Instance.LogDir, @"Gartelix");
                        string path = String.Format(@"{0}-{1}-{2}-{3}.log", dir, nowT.Year, nowT.Month, nowT.Day);
                        if (File.Exists(path))
                        {
                            for (int k = 1; k < 100; k++)
                            {
                                path = String.Format(@"{0}-{1}-{2}-{3}.{4}.log", dir, nowT.Year, nowT.Month, nowT.Day, k);
                                if (!File.Exists(path))
                                    break;
                            }
                        }

                        try
                        {
                            string pathName = path.ToString();

                            using (StreamWriter writer = File.CreateText(pathName))
                            {
                                writer.WriteLine("Feedback Error: " + e.Message);
                                writer.WriteLine("");
                                writer.WriteLine(mFeedbackForm.Report.ToString());
                                writer.Flush();
                                // The writer is flushed and closed before compression so the
                                // compressor reads the complete file.
                                writer.Close();

                                string tempPathName = string.Empty;
                                // The compressed file is moved to the log name plus ".bzip",
                                // replacing any earlier one, and the plain log is deleted. On a
                                // failure in this step the plain log is kept and named instead.
                                string bz2Name = Kompressor.CompressFile(pathName);
                                try
                                {
                                    tempPathName = pathName + ".bzip";
                                    if (File.Exists(tempPathName))
                                    {
                                        File.Delete(tempPathName);
                                    }
                                    File.Move(bz2Name, tempPathName);
                                    File.Delete(pathName);
                                }
                                catch
                                {
                                    tempPathName = pathName;
                                }

                                StringBuilder builder = new StringBuilder();
                                // The message shows the final file name: the .bzip file, or the
                                // plain log when moving failed.
                                builder.AppendFormat(String.Format(resourcesFormStrings.GetString("FeedbackProblem.Text"), tempPathName, "\n\n"));

                                MessageBox.Show(builder.ToString(), resourcesFormStrings.GetString("MessageBoxFeedbackProblemCaption.Text"),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Exclamation);
                            }
                        }
                        catch (Exception sendFileException)
                        {
                            // Reached when the fallback file cannot be written; the user sees that
                            // error instead.
                            MessageBox.Show(String.Format(resourcesFormStrings.GetString("MessageBoxLogfileProblem.Text"), sendFileException.Message),
                                resourcesFormStrings.GetString("MessageBoxLogfileProblemCaption.Text"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
                // Cleared after the using block has disposed the dialog, so the next request
                // creates a new one.
                mFeedbackForm = null;
            }
        }
        #endregion
        #region Help
        private void mHelpMenuItem_Click(object sender, System.EventArgs e)
        {
            DoHelp();
        }

        /// <summary>
        /// Opens the help file named by CheapHelp from the config docs folder.
        /// </summary>
        public void DoHelp()
        {
            CheapHelp.ShowHelp(ConfigManager.Instance.PathToConfig(@"docs\" + CheapHelp.GetHelpFileName()));
        }
        #endregion
        private void mShowAlertsMenuItem_Click(object sender, System.EventArgs e)
        {
            DoShowAlerts();
        }

        /// <summary>
        /// Flips the alert setting, saves it, informs the main window, and creates or disposes the
        /// alert window to match, so mDesktopAlert is null exactly while alerts are off.
        /// </summary>
        public void DoShowAlerts()
        {
            mShowAlertsMenuItem.Checked = !mShowAlertsMenuItem.Checked;
            if (mGartelixMain != null)
                mGartelixMain.UpdateShowAlertsCheck(mShowAlertsMenuItem.Checked);
            AutoSyncShell.Instance.UserSettings.SaveSettingStr("Behavior", "ShowDesktopAlerts", mShowAlertsMenuItem.Checked.ToString());

            if (mShowAlertsMenuItem.Checked)
            {
                if (mDesktopAlert == null)
                    CreateDesktopAlertWindow();
            }
            else
            {
                if (mDesktopAlert != null)
                {
                    mDesktopAlert.Dispose();
                    mDesktopAlert = null;
                }
            }
        }

        private void mSuspendSyncJobsMenuItem_Click(object sender, System.EventArgs e)
        {
            DoSuspendOrResumeSyncJobs();
        }

        /// <summary>
        /// Pauses unless the engine reports exactly StatusPaused, in which case it resumes. The
        /// check mark is then flipped after either action rather than set from the engine status.
        /// </summary>
        public void DoSuspendOrResumeSyncJobs()
        {
            StatusCode status = AutoSyncShell.Instance.Facade.GetEngineController().GetStatus();
            if (status != StatusCode.StatusPaused)
            {
                DoSuspendSyncJobs();
            }
            else
            {
                DoResumeSyncJobs();
            }
            mSuspendSyncJobsMenuItem.Checked = !mSuspendSyncJobsMenuItem.Checked;
        }

        /// <summary>
        /// Pauses all jobs through the facade and refreshes the icon immediately.
        /// </summary>
        public void DoSuspendSyncJobs()
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            DBG.INFO("Suspending sync jobs");
            AutoSyncShell.Instance.Facade.Pause();
            UpdateStatus();
        }

        /// <summary>
        /// Resumes all jobs through the facade and refreshes the icon immediately.
        /// </summary>
        public void DoResumeSyncJobs()
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            DBG.INFO("Resuming sync jobs");
            AutoSyncShell.Instance.Facade.Resume();
            UpdateStatus();
        }

        /// <summary>
        /// Opens or restores the manager window; an ObjectDisposedException is only logged.
        /// </summary>
        private void mOpenManagerMenuItem_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.ShowSyncMonitor();
            }
            catch (ObjectDisposedException ex)
            {
                DBG.ERROR(ex.ToString());
            }
        }
        #endregion
        #region Registeration methods
        #region Email registration
            #region Email Registration UI
        /// <summary>
        /// Sends the registration details as one GET request and returns true only on HTTP 200.
        /// Timeouts, non-success statuses and any other exceptions are logged and return false.
        /// </summary>
        private bool SendEmailCompanyInfo(string SerialNumber, string Email, bool PersonalUse, bool BusinessUse, bool Updates)
        {
            bool bRequestSuccess = false;

            // The query template has thirteen placeholders, {0} to {12}, filled in order by the
            // arguments below.
            string mURL = "http://api.registration.example/register3.php?date_time={0}&serial_number={1}&email_address={2}&personal_use={3}&business_use={4}&updates={5}&buildtype={6}&vers={7}&prod={8}&os={9}&mac_address={10}&locale={11}&esellerate_id={12}";

            // The timestamp is UTC in invariant culture, and the three booleans become TRUE or
            // FALSE.
            mURL = String.Format(mURL,
                                 DateTime.UtcNow.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                                 SerialNumber,
                                 Email,
                                 PersonalUse.ToString().ToUpper(),
                                 BusinessUse.ToString().ToUpper(),
                                 Updates.ToString().ToUpper(),
                                 VersionInfo.GetBuildType(),
                                 VersionInfo.GetBuildVersion(),
                                 ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.AutoSync, "ProductInfo", "ProductType", "autobackup"),
                                 WebParameterHelper.GetOS(),
                                 WebParameterHelper.GetMacAddress(),
                                 ConfigurationManager.AppSettings["CurrentCulture"],
                                 ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.AutoSync, "eSellerate", "eSellerId", " ")
                                 );
            // Only the part before the question mark is logged, so the query values are left out
            // of the log.
            DBG.INFO("AutoSyncMonitorShell.SendEmailCompanyInfo.mURL: " + mURL.Split('?')[0]);
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mURL);
                // Request timeout is 10000 ms; a timeout surfaces as an exception and yields
                // false.
                request.Timeout = 10000; // 10 secs

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        bRequestSuccess = true;
                    }
                }
            }
            catch (System.Exception e)
            {
                DBG.ERROR("AutoSyncMonitorShell::SendEmailCompanyInfo() - " + e.Message);
            }
            return bRequestSuccess;
        }
            #endregion
        #region Register Menu
        private void mRegisterMenuItem_Click(object sender, System.EventArgs e)
        {
            DoRegister();
        }

        /// <summary>
        /// Opens the registration dialog in register mode and returns whether a valid key resulted.
        /// </summary>
        public bool DoRegister()
        {
            return ShowRegisterEmailForm(true);
        }
        #endregion

            #region Free Trial/ Get updates Methods
        /// <summary>
        /// When the dialog is already open, it is restored and false is returned. In register mode
        /// the entered key is saved, the details are sent, the completion page opens, and the
        /// result finally comes from CheckRegistration. In trial mode the serial becomes "trial"
        /// and the email is stored only when sending succeeds.
        /// </summary>
        public bool ShowRegisterEmailForm(bool bRegister)
        {
            if (mRegisterEmailForm != null)
            {
                if (mRegisterEmailForm.WindowState == FormWindowState.Minimized)
                    mRegisterEmailForm.WindowState = FormWindowState.Normal;
                mRegisterEmailForm.Activate();
                mRegisterEmailForm.Show();
                return false;
            }
            else
            {
                mSelectedItem = mRegisterSelected;
                bool result = false;
                string pubKey = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.AutoSync, "eSellerate", "pubKey", string.Empty);
                using (mRegisterEmailForm = new RegisterEmailForm(bRegister, pubKey, Branding.NameType.BMU))
                {
                    mOpenModalForm = mRegisterEmailForm;

                    if (!bRegister)
                    {
                        mRegisterEmailForm.Title = mProductName;
                        string key = resourcesFormStrings.GetString("StayInformed.Text");
                        mRegisterEmailForm.RegisterLabelText = key;
                        key = String.Format(resourcesFormStrings.GetString("ProvideEmailAddr.Text"), mCompanyName);
                        mRegisterEmailForm.EnterProductKeyLabelText = key;
                    }

                    DialogResult dr = mRegisterEmailForm.ShowDialog();

                    if (dr == DialogResult.OK)
                    {
                        try
                        {
                            string serialNumber = mRegisterEmailForm.SerialNumber;
                            string email = mRegisterEmailForm.Email;

                            if (bRegister)
                            {
                                ConfigManager.Instance.ProductKey = serialNumber;
                            }
                            else    // evaluate/sign up for updates
                            {
                                //Ignore the entered trial serial number
                                serialNumber = "trial";
                            }

                            // Nothing is sent when SystemInformation.Network reports no
                            // connection; in register mode the saved key is still checked below.
                            if (SystemInformation.Network)
                            {
                                result = SendEmailCompanyInfo(serialNumber, email, mRegisterEmailForm.PersonalUseChecked,
                                                    mRegisterEmailForm.BusinessUseChecked, mRegisterEmailForm.UpdateChecked);

                                if (bRegister)
                                {
                                    // In register mode the completion page opens whether or not
                                    // the send succeeded.
                                    Landing.DoRedirectLanding(Landing.PageType.RegistrationComplete);
                                }
                                else if (result)
                                {
                                    mRegistry.SetValue("EmailSent", email);
                                    DBG.INFO("AutoSyncMonitorShell::ShowRegisterEmailForm() - User entered email address for free trial - " + email);
                                }
                                else
                                {
                                    DBG.ERROR("### AutoSyncMonitorShell::ShowRegisterEmailForm() - Could not send email address info - " + email);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            DBG.ERROR("### AutoSyncMonitorShell::ShowRegisterEmailForm() - " + e.ToString());
                        }
                    }

                    // In register mode the send result is discarded; only key validation decides
                    // the return value.
                    if (bRegister)
                        result = CheckRegistration();
                }
                // Clears the dialog state after the using block has disposed the form.
                mRegisterEmailForm = null;
                mSelectedItem = string.Empty;
                mOpenModalForm = null;
                return result;
            }
        }
        #endregion

        #endregion

        #region Purchase
        private void mPurchaseMenuItem_Click(object sender, System.EventArgs e)
        {
            DoPurchase();
        }

        /// <summary>
        /// CheckRegistration runs only when Purchase reports success.
        /// </summary>
        public bool DoPurchase()
        {
            return Purchase() && CheckRegistration();
        }

        /// <summary>
        /// Looks up the purchase window by its title and brings it to the front; if no such window
        /// exists, FindWindow returns 0, and failures are ignored.
        /// </summary>
        public void ShowPurchaseForm()
        {
            try
            {
                uint h = FindWindow(null, mPurchaseWindowTitle);
                SetForegroundWindow(h);
            }
            catch
            {
            }
        }

        /// <summary>
        /// If the dialog is open, it only receives focus. Otherwise a modal evaluation dialog shows
        /// expired-trial text and a pending-files button when the trial timer has expired, or a
        /// use-trial button when it has not. Once it closes, it will not be offered automatically
        /// again.
        /// </summary>
        public void ShowEvalForm()
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
            if (mEvalForm != null)
            {
                mEvalForm.Focus();
            }
            else
            {
                mEvalForm = new EvalForm(this);

                // customize the form's labels etc
                if (TimeBomb.Expired())
                {
                    mEvalForm.SetLabel1(String.Format(resourcesFormStrings.GetString("EvalExpired.Text"), mProductName), true);
                    mEvalForm.SetLabel2(String.Format(resourcesFormStrings.GetString("TrackFiles.Text"), mProductName), false);
                    mEvalForm.SetCenterButton(resourcesFormStrings.GetString("ViewPendingFiles.Text"));
                    mEvalForm.CenterButtonType = EvalForm.ButtonType.ExpiredTrial;
                }
                else
                {
                    mEvalForm.SetCenterButton(resourcesFormStrings.GetString("UseTrialVersion.Text"));
                }


                mEvalForm.ShowDialog();
                mEvalForm = null;
                bShowEvalForm = false;
            }
        }

        /// <summary>
        /// Replaces the trial timer with one lasting 36500 days; if the helper still reports
        /// expiry, it throws ApplicationException with a localized support message, which
        /// propagates out of CheckRegistration.
        /// </summary>
        private void DefuseTimeBomb()
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
            TimeBomb.CreateRegistryTimeBomb(100 * 365);  // 100 years
            if (TimeBomb.Expired())
            {
                string message = String.Format(resourcesFormStrings.GetString("GartelixRegisterFailed.Text"), mProductName, mCompanyName, mTechSupportInfo);
                throw new ApplicationException(message);
            }
            TimeBomb.AlreadyRegistered = true;
            DBG.INFO("AutoSyncMonitorShell::DefuseTimeBomb() - Software is registered");
        }

        /// <summary>
        /// Tries the configured web purchase redirect first and falls back to the embedded purchase
        /// window only when that returns false.
        /// </summary>
        public bool Purchase()
        {
            bool bSuccessPurchase = false;

            PurchaseManager purchaseMgr = new PurchaseManager(string.Empty,
                                                    "config\\BackMeUp.xml",
                                                    "ProductInfo",
                                                    "URL",
                                                    "ProductType",
                                                    "OEM",
                                                    "Region");
            bSuccessPurchase = purchaseMgr.DoRedirectPurchase();
            // if not buying from web site, continue with the eSellerate window
            if (!bSuccessPurchase)
            {
                bSuccessPurchase = DoESelleratePurchase();  
            }

            return bSuccessPurchase;
        }
        #endregion

        #region eseller
        // Returns true if the user registered.
        public bool DoESelleratePurchase()
        {
            // Returns true only when the purchase helper hands back a non-empty product key.
            bool bRetVal = false;

            // Clears the registration dialog reference before the purchase window opens.
            mRegisterEmailForm = null;

            // Every purchase setting comes from the eSellerate section of the AutoSync config and
            // defaults to an empty string.
            string laPublisherId = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.AutoSync, "eSellerate", "publisherId", string.Empty);
            string laEsellerId = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.AutoSync, "eSellerate", "eSellerId", string.Empty);
            string laPreviewId = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.AutoSync, "eSellerate", "previewId", string.Empty);
            string laErrorUrl = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.AutoSync, "eSellerate", "errorUrl", string.Empty);
            string laOpeningTitle = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.AutoSync, "eSellerate", "openingTitle", string.Empty);
            string laOpeningText = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.AutoSync, "eSellerate", "openingText", string.Empty);
            string laTrackingId = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.AutoSync, "eSellerate", "trackingId", string.Empty);
            string laAffiliateId = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.AutoSync, "eSellerate", "affiliateId", string.Empty);
            string laCouponId = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.AutoSync, "eSellerate", "couponId", string.Empty);
            string laActivationId = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.AutoSync, "eSellerate", "activationId", string.Empty);
            try
            {
                string productKey = eSellerateWebHelper.Purchase(
                                                            laPublisherId,
                                                            laEsellerId,
                                                            laPreviewId,
                                                            laErrorUrl,
                                                            laOpeningTitle,
                                                            laOpeningText,
                                                            laTrackingId,
                                                            laAffiliateId,
                                                            laCouponId,
                                                            laActivationId);
                // A non-empty key is saved as the product key and the completion page opens; an
                // empty key leaves registration unchanged.
                if (productKey.Length > 0)
                {
                    ConfigManager.Instance.ProductKey = productKey;
                    bRetVal = true;

                    Landing.DoRedirectLanding(Landing.PageType.RegistrationComplete);
                }
            }
            catch (eSellerateException e)
            {
                System.Windows.Forms.MessageBox.Show(null,
                    e.Message,
                    resourcesFormStrings.GetString("MessageBoxCaptionPurchaseErr.Text"),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
            return bRetVal;
        }
        #endregion

        /// <summary>
        /// Depends only on the cached mProductKey, not on the stored key.
        /// </summary>
        public bool IsRegistered()
        {
            return mProductKey.Length > 0;
        }

        /// <summary>
        /// With no stored key it reports unregistered and returns false. An invalid key shows a
        /// warning, is erased, and returns false. A valid key is cached and leads to DefuseTimeBomb
        /// through UpdateRegisterControl.
        /// </summary>
        public bool CheckRegistration()
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
            string productKey = ConfigManager.Instance.ProductKey;
            bool result = productKey.Length > 0;

            if (!result)
            {
                DBG.INFO("AutoSyncMonitorShell::CheckRegistration() - No product key, software not registered");
                // Refreshes the main window's registration display on the no-key path as well.
                UpdateRegisterControl(false);
                return false;
            }

            string pubKey = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.AutoSync, "eSellerate", "pubKey", string.Empty);
            bool bValidProductKey = eSellerateWebHelper.ValidateSerialNumber(productKey, string.Empty, string.Empty, pubKey);

            if (!bValidProductKey)
            {
                DBG.ERROR("AutoSyncMonitorShell::CheckRegistration() - Found invalid product key");
                MessageBox.Show(this,
                    String.Format(resourcesFormStrings.GetString("MessageBoxTextInvalidSerial.Text"), mProductName),
                    resourcesFormStrings.GetString("MessageBoxCaptionInvalidSerial.Text"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                ConfigManager.Instance.ProductKey = string.Empty;
                result = false;
            }

            // Caching happens after any erasure above, so IsRegistered matches the stored key.
            mProductKey = ConfigManager.Instance.ProductKey;
            UpdateRegisterControl(result);

            return result;
        }

        /// <summary>
        /// Refreshes the main window's registration status when it exists, and extends the trial
        /// timer only for a registered product.
        /// </summary>
        public void UpdateRegisterControl(bool registered)
        {
            if (mGartelixMain != null)
                mGartelixMain.RefreshRegistrationStatus();
            if (registered)
                DefuseTimeBomb();
        }
        #endregion
        #region Exit
        private void mExitMenuItem_Click(object sender, System.EventArgs e)
        {
            DoExit();
        }

        /// <summary>
        /// After confirmation, stops the service through mBMUService, which can block while the
        /// service stops, and then exits the application.
        /// </summary>
        public void DoExit()
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
            DialogResult dr = MessageBox.Show(this,
                String.Format(resourcesFormStrings.GetString("ConfirmExitMessage.Text"), mProductName, "\r\n"),
                String.Format(resourcesFormStrings.GetString("ConfirmExitCaption.Text"), mProductName),
                MessageBoxButtons.OKCancel, MessageBoxIcon.Information);

            if (dr == DialogResult.OK)
            {
                DBG.INFO("Exit Menu item selected.  Exiting...");
                mBMUService.DoOnStop();
                Application.Exit();
            }
        }
        #endregion
        #endregion
        #endregion
        #region MainForm

        /// <summary>
        /// Creates the main window once and hooks its close and wizard callbacks. On that first
        /// creation an unregistered user also gets the modal evaluation dialog, so this call
        /// returns only after it closes. Later calls just restore the existing window.
        /// </summary>
        public void ShowSyncMonitor()
        {
            if (mGartelixMain == null)
            {
                mGartelixMain = new MainForm2(this);
                mGartelixMain.Closed += new System.EventHandler(mSyncQuatre_Closed);
                mGartelixMain.OnLaunchWizard = this.mDelegateLaunchWizard;
                
                ShowGartelixMain();
                if (!IsRegistered() && bShowEvalForm)
                    ShowEvalForm();
            }
            else
                ShowGartelixMain();
        }

        //	Allow Eval Form to set registered and get the serial number from the drive.
        public bool RegisterWDExternalDevice(bool displayNotFoundMessage, bool displayShieldPrompt)
        {
            // Returns true only when a device was detected, the user confirmed the dialog, and the
            // key read from the device passes CheckRegistration.
            bool bRetVal = false;
            // OEM defaults to null when the ProductInfo/OEM setting is absent; it is passed on to
            // both helpers.
            string OEM = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.AutoSync, "ProductInfo", "OEM", null);
            mRegisterExternalDevice = new WDRegisterExternalDevice(Branding.NameType.BMU, displayShieldPrompt, OEM);

            Galvilix.DataClad.GartelixRemoteCore.GartelixRemoteCoreManager.Instance.NameType = Galvilix.Utility.Branding.NameType.BMU;

            mDetectExternalDeviceManager.CreateDetectExternalDevice(OEM, Branding.NameType.AutoSync, true);
            if (mDetectExternalDeviceManager.ExternalDeviceWasDetected())
            {
                // Detecting a device stops the evaluation dialog from appearing automatically,
                // whatever the user chooses next.
                bShowEvalForm = false;
                RegisterWDEmail feedForm = new RegisterWDEmail(mRegisterExternalDevice, OEM);
                DialogResult dr = feedForm.ShowDialog();

                if (dr == DialogResult.OK)
                {
                    // The registration time is stored as UTC ticks before the device key is
                    // validated.
                    RegistryConfigInfo.Instance.SetValue("RegistrationDate", DateTime.UtcNow.Ticks);

                    ConfigManager.Instance.ProductKey = mRegisterExternalDevice.GetProductKey();
                    if (CheckRegistration())
                    {
                        Landing.DoRedirectLanding(Landing.PageType.RegistrationComplete);
                        bRetVal = true;
                    }
                }
                else
                {
                    // Cancelling closes any open evaluation dialog.
                    if (mEvalForm != null)
                    {
                        mEvalForm.Close();
                        mEvalForm = null;
                        bShowEvalForm = false;
                    }
                }
            }
            else if (displayNotFoundMessage)
            {
                // Shown only when the caller asked for a not-found message; both texts are
                // formatted with the branded company name.
                string bodyText = String.Format(resourcesFormStrings.GetString("HardDriveNotFound.Text"), Branding.Instance.GetName(Branding.NameType.Company));
                MessageBox.Show(bodyText, String.Format(resourcesFormStrings.GetString("HardDriveNotFoundTitle.Text"), Branding.Instance.GetName(Branding.NameType.Company)));
            }
            return bRetVal;
        }

        /// <summary>
        /// Returns silently when no main window exists; otherwise it restores a minimized window
        /// and brings it forward.
        /// </summary>
        public void ShowGartelixMain()
        {
            if (mGartelixMain == null)
            {
                return;
            }

            if (mGartelixMain.WindowState == FormWindowState.Minimized)
                mGartelixMain.WindowState = FormWindowState.Normal;
            mGartelixMain.Activate();
            mGartelixMain.Show();
        }

        /// <summary>
        /// Clears the reference so the next ShowSyncMonitor builds a new window, which also offers
        /// the evaluation dialog again while bShowEvalForm is true.
        /// </summary>
        private void mSyncQuatre_Closed(object sender, System.EventArgs e)
        {
            this.mGartelixMain = null;
            Shell32.FlushMemory();
        }
        #endregion
        #region Device Event Watcher
        /// <summary>
        /// Logs the drive letter and whether it was inserted or ejected, then passes the whole
        /// event to the facade.
        /// </summary>
        private void mDeviceWatcher_Notify(object o, DeviceEventArgs a)
        {
            string status = string.Format("Drive {0}: {1}",
                a.DriveLetter,
                a.Event == DeviceEventArgs.EventType.DbtDeviceArrival ? "inserted" : "ejected");

            DBG.VERBOSE(status);

            AutoSyncShell.Instance.Facade.HandleDeviceEvent(a);
        }
        #endregion
        #region Config
        /// <summary>
        /// Stored in the registry as a string; a value that does not parse as a boolean is logged
        /// and read as false.
        /// </summary>
        bool AutoStart
        {
            get
            {
                try
                {
                    return Convert.ToBoolean((string)mRegistry.GetValue("AutoStart", bool.FalseString));
                }
                catch (System.Exception e)
                {
                    DBG.ERROR("### AutoSyncMonitorShell::AutoStart - Unable to get AutoStart from registry. Error: " + e.Message);
                    return false;
                }
            }
            set
            {
                mRegistry.SetValue("AutoStart", value);
            }
        }

        /// <summary>
        /// Becomes true the first time the wizard adds a job; CheckTimeBomb uses it to decide
        /// between a 31-day and an already-expired trial timer.
        /// </summary>
        bool FirstTimeConfig
        {
            get
            {
                try
                {
                    return Convert.ToBoolean((string)mRegistry.GetValue("FirstTimeConfig", bool.FalseString));
                }
                catch (System.Exception e)
                {
                    DBG.ERROR("### AutoSyncMonitorShell::FirstTimeConfig - Unable to get FirstTimeConfig from registry. Error: " + e.Message);
                    return false;
                }
            }
            set
            {
                mRegistry.SetValue("FirstTimeConfig", value);
            }
        }

        /// <summary>
        /// Runs the configuration wizard: a backup task in first-time mode, otherwise a sync-to
        /// task, with space limits from the app settings. A completed wizard adds the job. The
        /// first completed run also sets FirstTimeConfig and AutoStart and creates a 31-day trial
        /// timer.
        /// </summary>
        public void ConfigNewProvider(bool firstTime)
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            bool showUserApps = (ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.AutoSync, "Behavior", "ShowUserAppsInQuickPickList", bool.FalseString) == bool.TrueString);

            ProcessingRules rules = new ProcessingRules();

            try
            {
                Hashtable criteria = new Hashtable();
                criteria["task"] = firstTime ? RuleTask.TaskBackup : RuleTask.TaskSyncTo;
                criteria["destinationType"] = DestinationType.GartelixNetwork;
                criteria["SpaceWarningLimit"] = System.Configuration.ConfigurationManager.AppSettings["SpaceWarningLimit"];
                criteria["SpaceDenyLimit"] = System.Configuration.ConfigurationManager.AppSettings["SpaceDenyLimit"];

                // The wizard fills both the rules and the criteria table, and AddJob receives
                // both.
                bool wizcomplete = ConfigWizard.RunConfigWizard(rules, criteria, firstTime, showUserApps, new ConfigWizardProviderCreatedEventHandler(configWizard_ProviderCreated), null);

                if (wizcomplete)
                {
                    AutoSyncShell.Instance.Facade.AddJob(criteria, rules);

                    if (!this.FirstTimeConfig)
                    {
                        this.FirstTimeConfig = true;
                        this.AutoStart = true;
                        TimeBomb.CreateRegistryTimeBomb(31);
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("### AutoSyncMonitorShell::ConfigNewProvider() - Unable to config new provider for the new sync plan. Error: " + e.Message);
            }
        }

        /// <summary>
        /// Same as ConfigNewProvider, starting from a given folder; any exception is logged.
        /// </summary>
        public void ConfigNewSyncProviderWithPath(string path)
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            bool showUserApps = (ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.AutoSync, "Behavior", "ShowUserAppsInQuickPickList", bool.FalseString) == bool.TrueString);

            ProcessingRules rules = new ProcessingRules();

            try
            {
                Hashtable criteria = new Hashtable();
                // Always a sync-to task without space limits, unlike ConfigNewProvider.
                criteria["task"] = RuleTask.TaskSyncTo;
                criteria["destinationType"] = DestinationType.GartelixNetwork;

                bool wizcomplete = ConfigWizard.RunSyncConfigWizardWithPath(rules, criteria, path, showUserApps, new ConfigWizardProviderCreatedEventHandler(configWizard_ProviderCreated));
                if (wizcomplete)
                {
                    AutoSyncShell.Instance.Facade.AddJob(criteria, rules);
                }
            }
            catch (System.Exception e)
            {
                DBG.ERROR("### AutoSyncMonitorShell::ConfigNewSyncProviderWithPath() - Unable to config new provider for the new sync plan. Error: " + e.Message);
            }
        }

        /// <summary>
        /// Passed to both wizards as the provider-created callback; it takes no action.
        /// </summary>
        void configWizard_ProviderCreated(object sender, Galvilix.BMU.Configuration.ProviderCreatedEventArgs e)
        {
        }
        #endregion

        #region Update
        /// <summary>
        /// Shows a self-closing update notice aligned to the bottom-right corner of the working
        /// area of the screen that holds this form.
        /// </summary>
        public void ShowUpdateAlert(string description, string url, string version)
        {
            UpdateAlertForm alert = new UpdateAlertForm();
            alert.Description = description;
            alert.URL = url;
            alert.Version = version;
            Rectangle workingRect = Screen.GetWorkingArea(this);
            alert.Location = new Point(workingRect.Right - alert.Width, workingRect.Bottom - alert.Height);
            alert.AutoClose = true;
            alert.AutoCloseTimeOut = 20;
            alert.AlertAnimation = DevComponents.DotNetBar.eAlertAnimation.BottomToTop;
            alert.AlertAnimationDuration = 300;
            alert.BringToFront();
            alert.Show(false);
        }
        #endregion

        #region WndProc
        /// <summary>
        /// Handles the two registered messages, message 1124, and WM_ENDSESSION with exactly
        /// ENDSESSION_CLOSEAPP; each of these is consumed without calling the base. Every other
        /// message, including other WM_ENDSESSION cases, goes to the base handler.
        /// </summary>
        protected override void DefWndProc (ref System.Windows.Forms.Message m)
        {
            if (m.Msg == sOpenGartelixMessage)
            {
                this.ShowSyncMonitor();
            }
            else if (m.Msg == sQuitGartelixMessage)
            {
                Application.Exit();
            }
            else if (m.Msg == 1124)
            {
                // Routes through ShowSyncWizard, which posts the work, so the message handler
                // returns before the wizard opens.
                ShowSyncWizard();
            }
            else if (m.Msg == WM_ENDSESSION)
            {
                DBG.INFO("WM_ENDSESSION signaled.");
                // LParam is read as a 64-bit value and narrowed to Int32 before the comparison.
                Int32 iParam = (Int32)m.LParam.ToInt64();
                if (iParam == ENDSESSION_CLOSEAPP)
                {
                    DBG.INFO("lParam is ENDSESSION_CLOSEAPP.");
                    Application.Exit();
                }
                else
                {
                    base.DefWndProc (ref m);
                }
            }
            else
                base.DefWndProc (ref m);
        }
        #endregion

        #region Registry Monitor
        /// <summary>
        /// Reads the path left by the shell extension and deletes it at once, so each path is
        /// handled at most once; null means no path is waiting.
        /// </summary>
        private string GetUserSelectedPath()
        {
            string path = (string)mRegistry.GetValue(RegistryConfigInfo.Instance.ShellExtKey, "UserSelectedPath", null);
            mRegistry.DeleteValue(RegistryConfigInfo.Instance.ShellExtKey, "UserSelectedPath");
            return path;
        }

        /// <summary>
        /// Posts ShowSyncWizardUI to the form's thread, because it is reached from the
        /// registry-monitor callback as well as from DefWndProc.
        /// </summary>
        public void ShowSyncWizard()
        {
            this.BeginInvoke(new MethodInvoker(ShowSyncWizardUI));
        }

        /// <summary>
        /// Ignores an empty or missing path, logs a path that is not an existing directory, and
        /// otherwise runs the sync wizard preset to that folder.
        /// </summary>
        private void ShowSyncWizardUI()
        {
            string path = GetUserSelectedPath();
            if (string.IsNullOrEmpty(path))
                return;

            if (!Directory.Exists(path))
            {
                DBG.ERROR("### AutoSyncMonitorShell::ShowSyncWizardUI() - Not a directory - " + path);
                return;
            }

            DBG.INFO("AutoSyncMonitorShell::ShowSyncWizardUI() - " + path);
            ConfigNewSyncProviderWithPath(path);
        }

        /// <summary>
        /// Starts CheckRegistryChanges on a background thread, so it does not keep the process
        /// alive at exit; errors while starting are logged.
        /// </summary>
        private void MonitorRegistry()
        {
            try
            {
                // init a new processing thread
                mRegistryProcessor = new Thread(new ThreadStart(this.CheckRegistryChanges));

                if (mRegistryProcessor != null)
                {
                    mRegistryProcessor.IsBackground = true;   // don't care if it dies
                    mRegistryProcessor.Priority = ThreadPriority.Normal;
                    mRegistryProcessor.Start();
                    DBG.INFO("AsyncMonitorShell::MonitorRegistry() - Started CheckRegistryChanges thread");
                }
                else
                {
                    DBG.ERROR("### AsyncMonitorShell::MonitorRegistry() - Unable to create a new thread");
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("### AsyncMonitorShell::MonitorRegistry() - " + e.Message);
            }
        }

        // each registry settings
        public void CheckRegistryChanges()
        {
            try
            {
                // The value is reset to empty before monitoring begins, and ShowSyncWizardUI
                // ignores an empty value.
                mRegistry.SetValue(RegistryConfigInfo.Instance.ShellExtKey, "UserSelectedPath", string.Empty);
                // The monitored key is the shell-extension key under HKEY_CURRENT_USER.
                mRegistryMonitor = new RegistryMonitor(Path.Combine("HKEY_CURRENT_USER", RegistryConfigInfo.Instance.ShellExtKey));
                mRegistryMonitor.RegChanged += new EventHandler(CheckRegistryChanges_OnRegChanged);
                mRegistryMonitor.Error += new ErrorEventHandler(CheckRegistryChanges_OnError);
                mRegistryMonitor.Start();
                DBG.INFO("AsyncMonitorShell::CheckRegistryChanges() - RegistryMonitor started");
            }
            catch (Exception e)
            {
                DBG.ERROR("### AsyncMonitorShell::CheckRegistryChanges() - " + e.Message);
            }
        }

        //registery changed event handler
        private void CheckRegistryChanges_OnRegChanged(object sender, EventArgs e)
        {
            // Each reported change tries the wizard. GetUserSelectedPath deletes the value itself;
            // if the monitor reports that deletion as another change, the next pass reads null and
            // returns.
            ShowSyncWizard();
        }

        //error handled for registry monitor
        private void CheckRegistryChanges_OnError(object sender, System.IO.ErrorEventArgs e)
        {
            // Monitor errors are only logged; nothing restarts the monitor here.
            DBG.ERROR("### AsyncMonitorShell::CheckRegistryChanges_OnError() - " + e.GetException().ToString());
        }
        #endregion
    }
}
