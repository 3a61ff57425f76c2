/*
 * Main window of the sync client: it lists each synchronize job as a panel, mirrors the engine's
 * pause state, and turns menu and explorer-bar clicks into calls on the shell and the shared
 * facade. Construction sets the UI culture, builds the controls and applies branding. Load then
 * localizes the menus, subscribes to the facade's job-added and job-deleted events, registers
 * providers, loads the job panels and starts a one-second timer that polls the engine status.
 * Facade events are marshalled to the UI thread with Invoke before panels are added or removed.
 * The list selection decides which job the sync-now, remove and view-deleted actions act on.
 * Dispose removes the facade subscriptions made during Load.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Configuration;
using System.Reflection;
using System.Security.Cryptography;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Galvilix.Utility;
using Galvilix.DataClad;
using Galvilix.DataClad.Providers;
using Galvilix.BMU.Configuration;
using XMLSettings;
using Galvilix.Interop;
using StatusCode = Galvilix.DataClad.Utility.StatusCode;

namespace Gartelix.Client.AutoSync
{
	public class MainForm2 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Signature used to marshal job add and delete notifications onto the UI thread with
		/// Control.Invoke; AddJob and RemoveJob both match it.
		/// </summary>
		public delegate void JobChangeInvoker( JobInfo job );

		/// <summary>
		/// Processing-rule IDs that GetPathLabel looks for among a job's rules; the left and right
		/// values become the hashtable keys under which mViewDeletedFilesButtonItem_Click finds the
		/// job's two folder paths.
		/// </summary>
		private const string LeftEssentialPathId = "469CBA5B-2410-4582-8E72-CBAC8269483E";
		private const string RightEssentialPathId = "8149A463-37C3-40A0-9A97-4C0803913CAC";

		/// <summary>
		/// Source of the localized texts and the pause/resume images; GetString and GetObject
		/// resolve against the thread's CurrentUICulture, which each constructor sets before
		/// anything reads from this manager.
		/// </summary>
		System.Resources.ResourceManager resourcesFormStrings = new System.Resources.ResourceManager(
			"Gartelix.Client.AutoSync.FormStrings",
			System.Reflection.Assembly.GetExecutingAssembly() );
		CultureInfo ci = new CultureInfo( System.Configuration.ConfigurationManager.AppSettings[ "CurrentUICulture" ] );
		System.Threading.ManualResetEvent mServiceNotAvailableWaitHandle = new System.Threading.ManualResetEvent(false);
		private string mPauseAllSyncsText = string.Empty;
		private string mResumeAllSyncsText = string.Empty;
		private string mGartelixShare = string.Empty;

		GartelixClientConfigFacade mFacade = new GartelixClientConfigFacade();
		Galvilix.BMU.Configuration.WizardConfigInfo mConfigInfo = new WizardConfigInfo();
		
		/// <summary>
		/// Shell that receives most menu actions, such as verify, register, purchase, help and
		/// pause or resume. Only the constructor that takes a shell sets it, so it stays null with
		/// the string-array constructor.
		/// </summary>
		private AutoSyncMonitorShell mShell;

		/// <summary>
		/// Kept in fields so Dispose can unsubscribe the exact delegate instances that InitGartelix
		/// added to the facade events.
		/// </summary>
		private JobsChangedHandler mJobAddedDelegate;
		private JobsChangedHandler mJobDeletedDelegate;

		private Image mPauseAllSyncsImage;
		private Image mResumeAllSyncsImage;
		/// <summary>
		/// True only while the last UpdateStatus saw the engine in the Paused state; every other
		/// handled state sets it to false, and SystemStarting leaves it unchanged.
		/// </summary>
		private bool bSyncsPaused = false;
		/// <summary>
		/// Panel for which the per-job action group was last laid out.
		/// UpdateProviderInstanceDetails compares against it to skip the relayout when the same
		/// panel is reselected. The remove, sync-now and view-deleted actions act on this panel.
		/// </summary>
		private JobItemPanel mSelectedDestinationActivityPanel = null;
		private bool isActive = false;
		private string mProductName;
		private string mAutoBackup;
		private string mAutoBackupPro;
		/// <summary>
		/// Branding colors read in DoBranding; Color.Empty here selects the built-in fallbacks in
		/// SetCustomColors and SetDetailPanelSelection.
		/// </summary>
		private Color mFreeTrialExpiredButtonTextColor;
		private Color mDestinationListBoxBackColor;
		private Color mDestinationPanelSelectColor;

		/// <summary>
		/// Screen point where the deleted-files popup opens; mViewDeletedFilesButtonItem_MouseDown
		/// writes it and PopupBar reads it.
		/// </summary>
		private System.Drawing.Point cursorPoint = new Point(0, 0);

		#region Designer Generated Code
		private System.ComponentModel.IContainer components;
		private DevComponents.DotNetBar.DockSite dockSite3;
		private DevComponents.DotNetBar.DockSite dockSite4;
		private DevComponents.DotNetBar.DockSite dockSite5;
		private DevComponents.DotNetBar.Bar mMainMenu;
		private DevComponents.DotNetBar.ButtonItem mActionsMenu;
		private DevComponents.DotNetBar.ButtonItem mVerifyBackupsMenuItem;
		private DevComponents.DotNetBar.ButtonItem mCloseMenuItem;
		private DevComponents.DotNetBar.ButtonItem mSettingsMenu;
		private DevComponents.DotNetBar.ButtonItem mShowAlertsMenuItem;
		private DevComponents.DotNetBar.ButtonItem mHelpMenu;
		private DevComponents.DotNetBar.ButtonItem mRegisterMenuItem;
		private DevComponents.DotNetBar.ButtonItem mPurchaseMenuItem;
		private DevComponents.DotNetBar.ButtonItem mSendFeedbackMenuItem;
		private DevComponents.DotNetBar.ButtonItem mCheckUpdatesMenuItem;
		private DevComponents.DotNetBar.ButtonItem mViewHelpMenuItem;
		private DevComponents.DotNetBar.ButtonItem mAboutMenuItem;
		private System.Windows.Forms.Panel mFreeTrialExpiredPanel;
		private DevComponents.DotNetBar.ButtonX mFreeTrialExpiredButton;
		private DevComponents.DotNetBar.DockSite dockSite6;
		public DelegateLaunchWizard mDelegateLaunchWizard = null;
		private System.Windows.Forms.Panel mBottomPanel;
		private System.Windows.Forms.Panel mMiddlePanel;
		private System.Windows.Forms.Panel mDestinationPanel;
		private System.Windows.Forms.Panel mLeftMenuPanel;
		private DevComponents.DotNetBar.ExplorerBar explorerBar1;
		private DevComponents.DotNetBar.ExplorerBar explorerBar2;
		private DevComponents.DotNetBar.ExplorerBarGroupItem mBackupRestoreGroup;
		private DevComponents.DotNetBar.ButtonItem mCreateSyncButtonItem;
		private DevComponents.DotNetBar.ButtonItem mPauseSyncJobsButtonItem;
		private DevComponents.DotNetBar.ExplorerBarGroupItem mProviderInstanceGroup;
		private DevComponents.DotNetBar.ButtonItem mSyncNowButtonItem;
		private DevComponents.DotNetBar.ButtonItem mRemoveBackupButtonItem;
		private DevComponents.DotNetBar.ButtonItem mViewDeletedFilesButtonItem;
		private DevComponents.DotNetBar.ExplorerBarGroupItem mOtherToolsGroup;
		private DevComponents.DotNetBar.ButtonItem mAutoBackupProduct;
		private DevComponents.DotNetBar.ButtonItem mGartelixShareProduct;
		private System.Windows.Forms.Panel mTopPanel;
		private System.Windows.Forms.Splitter mSplitter;
		private Galvilix.DataClad.UI.PanelListBox mMainJobListPanel;
		private System.Windows.Forms.Timer mUpdateTimer;
		/// <summary>
		/// Popup menu rebuilt on each CreatePopupMenu call; ShowLeftFolder and ShowRightFolder look
		/// up its sub-items by name.
		/// </summary>
		private DevComponents.DotNetBar.ButtonItem m_PopupFromCode;
		private System.Windows.Forms.PictureBox mPoweredByGartelixPic;
		private System.Windows.Forms.PictureBox mGartelixPictureBox;
		private DevComponents.DotNetBar.DotNetBarManager mDotNetBarManager;
		private DevComponents.DotNetBar.DockSite barTopDockSite;
		private DevComponents.DotNetBar.DockSite barBottomDockSite;
		private DevComponents.DotNetBar.DockSite barLeftDockSite;
		private DevComponents.DotNetBar.DockSite barRightDockSite;
		private DevComponents.DotNetBar.DockSite dockSite2;
		private DevComponents.DotNetBar.DockSite dockSite1;
		/// <summary>
		/// Starts enabled from InitializeComponent with a 300000 ms (five minute) interval; its
		/// first tick disposes it, so SuggestCloseMainWindow is called at most once per form.
		/// </summary>
		private System.Windows.Forms.Timer mCloseReminderTimer;

		/// <summary>
		/// Creates every control and wires all form, timer, menu and list event handlers.
		/// ApplyResources reads the localized resources for the culture the constructor set just
		/// before this call. mUpdateTimer is created stopped and started later in InitGartelix,
		/// while mCloseReminderTimer starts enabled here.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm2));
			this.barTopDockSite = new DevComponents.DotNetBar.DockSite();
			this.dockSite1 = new DevComponents.DotNetBar.DockSite();
			this.mTopPanel = new System.Windows.Forms.Panel();
			this.mGartelixPictureBox = new System.Windows.Forms.PictureBox();
			this.mDotNetBarManager = new DevComponents.DotNetBar.DotNetBarManager(this.components);
			this.barBottomDockSite = new DevComponents.DotNetBar.DockSite();
			this.barLeftDockSite = new DevComponents.DotNetBar.DockSite();
			this.barRightDockSite = new DevComponents.DotNetBar.DockSite();
			this.dockSite2 = new DevComponents.DotNetBar.DockSite();
			this.mCloseReminderTimer = new System.Windows.Forms.Timer(this.components);
			this.mUpdateTimer = new System.Windows.Forms.Timer(this.components);
			this.mFreeTrialExpiredPanel = new System.Windows.Forms.Panel();
			this.mFreeTrialExpiredButton = new DevComponents.DotNetBar.ButtonX();
			this.mBottomPanel = new System.Windows.Forms.Panel();
			this.mPoweredByGartelixPic = new System.Windows.Forms.PictureBox();
			this.mMiddlePanel = new System.Windows.Forms.Panel();
			this.mDestinationPanel = new System.Windows.Forms.Panel();
			this.mMainJobListPanel = new Galvilix.DataClad.UI.PanelListBox();
			this.mSplitter = new System.Windows.Forms.Splitter();
			this.mLeftMenuPanel = new System.Windows.Forms.Panel();
			this.explorerBar1 = new DevComponents.DotNetBar.ExplorerBar();
			this.explorerBar2 = new DevComponents.DotNetBar.ExplorerBar();
			this.mBackupRestoreGroup = new DevComponents.DotNetBar.ExplorerBarGroupItem();
			this.mCreateSyncButtonItem = new DevComponents.DotNetBar.ButtonItem();
			this.mPauseSyncJobsButtonItem = new DevComponents.DotNetBar.ButtonItem();
			this.mProviderInstanceGroup = new DevComponents.DotNetBar.ExplorerBarGroupItem();
			this.mSyncNowButtonItem = new DevComponents.DotNetBar.ButtonItem();
			this.mRemoveBackupButtonItem = new DevComponents.DotNetBar.ButtonItem();
			this.mViewDeletedFilesButtonItem = new DevComponents.DotNetBar.ButtonItem();
			this.mOtherToolsGroup = new DevComponents.DotNetBar.ExplorerBarGroupItem();
			this.mAutoBackupProduct = new DevComponents.DotNetBar.ButtonItem();
			this.mGartelixShareProduct = new DevComponents.DotNetBar.ButtonItem();
			this.dockSite3 = new DevComponents.DotNetBar.DockSite();
			this.dockSite4 = new DevComponents.DotNetBar.DockSite();
			this.dockSite5 = new DevComponents.DotNetBar.DockSite();
			this.dockSite6 = new DevComponents.DotNetBar.DockSite();
			this.mMainMenu = new DevComponents.DotNetBar.Bar();
			this.mActionsMenu = new DevComponents.DotNetBar.ButtonItem();
			this.mVerifyBackupsMenuItem = new DevComponents.DotNetBar.ButtonItem();
			this.mCloseMenuItem = new DevComponents.DotNetBar.ButtonItem();
			this.mSettingsMenu = new DevComponents.DotNetBar.ButtonItem();
			this.mShowAlertsMenuItem = new DevComponents.DotNetBar.ButtonItem();
			this.mHelpMenu = new DevComponents.DotNetBar.ButtonItem();
			this.mRegisterMenuItem = new DevComponents.DotNetBar.ButtonItem();
			this.mPurchaseMenuItem = new DevComponents.DotNetBar.ButtonItem();
			this.mSendFeedbackMenuItem = new DevComponents.DotNetBar.ButtonItem();
			this.mCheckUpdatesMenuItem = new DevComponents.DotNetBar.ButtonItem();
			this.mViewHelpMenuItem = new DevComponents.DotNetBar.ButtonItem();
			this.mAboutMenuItem = new DevComponents.DotNetBar.ButtonItem();
			this.mTopPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mGartelixPictureBox)).BeginInit();
			this.mFreeTrialExpiredPanel.SuspendLayout();
			this.mBottomPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mPoweredByGartelixPic)).BeginInit();
			this.mMiddlePanel.SuspendLayout();
			this.mDestinationPanel.SuspendLayout();
			this.mLeftMenuPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.explorerBar1)).BeginInit();
			this.explorerBar1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.explorerBar2)).BeginInit();
			this.dockSite5.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mMainMenu)).BeginInit();
			this.SuspendLayout();
			// 
			// barTopDockSite
			// 
			this.barTopDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
			this.barTopDockSite.BackColor2 = System.Drawing.Color.Transparent;
			this.barTopDockSite.BackColorGradientAngle = 0;
			resources.ApplyResources(this.barTopDockSite, "barTopDockSite");
			this.barTopDockSite.Name = "barTopDockSite";
			this.barTopDockSite.TabStop = false;
			// 
			// dockSite1
			// 
			this.dockSite1.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
			this.dockSite1.BackColor2 = System.Drawing.Color.Transparent;
			this.dockSite1.BackColorGradientAngle = 0;
			resources.ApplyResources(this.dockSite1, "dockSite1");
			this.dockSite1.Name = "dockSite1";
			this.dockSite1.TabStop = false;
			// 
			// mTopPanel
			// 
			this.mTopPanel.BackColor = System.Drawing.Color.Transparent;
			this.mTopPanel.Controls.Add(this.mGartelixPictureBox);
			resources.ApplyResources(this.mTopPanel, "mTopPanel");
			this.mTopPanel.Name = "mTopPanel";
			// 
			// mGartelixPictureBox
			// 
			resources.ApplyResources(this.mGartelixPictureBox, "mGartelixPictureBox");
			this.mGartelixPictureBox.BackColor = System.Drawing.Color.Transparent;
			this.mGartelixPictureBox.ErrorImage = null;
			this.mGartelixPictureBox.InitialImage = null;
			this.mGartelixPictureBox.Name = "mGartelixPictureBox";
			this.mGartelixPictureBox.TabStop = false;
			// 
			// mDotNetBarManager
			// 
			this.mDotNetBarManager.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.F1);
			this.mDotNetBarManager.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlC);
			this.mDotNetBarManager.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlA);
			this.mDotNetBarManager.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlV);
			this.mDotNetBarManager.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlX);
			this.mDotNetBarManager.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.CtrlZ);
			this.mDotNetBarManager.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.Del);
			this.mDotNetBarManager.AutoDispatchShortcuts.Add(DevComponents.DotNetBar.eShortcut.Ins);
			this.mDotNetBarManager.BottomDockSite = this.barBottomDockSite;
			this.mDotNetBarManager.DefinitionName = "";
			this.mDotNetBarManager.LeftDockSite = this.barLeftDockSite;
			this.mDotNetBarManager.LicenseKey = "YOUR-DOTNETBAR-LICENSE-KEY";
			this.mDotNetBarManager.MenuDropShadow = DevComponents.DotNetBar.eMenuDropShadow.Show;
			this.mDotNetBarManager.ParentForm = this;
			this.mDotNetBarManager.RightDockSite = this.barRightDockSite;
			this.mDotNetBarManager.Style = DevComponents.DotNetBar.eDotNetBarStyle.OfficeXP;
			this.mDotNetBarManager.ToolbarBottomDockSite = this.dockSite6;
			this.mDotNetBarManager.ToolbarLeftDockSite = this.dockSite3;
			this.mDotNetBarManager.ToolbarRightDockSite = this.dockSite4;
			this.mDotNetBarManager.ToolbarTopDockSite = this.dockSite5;
			this.mDotNetBarManager.TopDockSite = this.dockSite2;
			this.mDotNetBarManager.AutoHideDisplay += new DevComponents.DotNetBar.DotNetBarManager.AutoHideDisplayEventHandler(this.mDotNetBarManager_AutoHideDisplay);
			this.mDotNetBarManager.ContainerLoadControl += new System.EventHandler(this.mDotNetBarManager_ContainerLoadControl);
			this.mDotNetBarManager.ItemClick += new System.EventHandler(this.mDotNetBarManager_ItemClick);
			this.mDotNetBarManager.BarClosing += new DevComponents.DotNetBar.DotNetBarManager.BarClosingEventHandler(this.mDotNetBarManager_BarClosing);
			this.mDotNetBarManager.PopupShowing += new System.EventHandler(this.mDotNetBarManager_PopupShowing);
			// 
			// barBottomDockSite
			// 
			this.barBottomDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
			this.barBottomDockSite.BackColor2 = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.barBottomDockSite, "barBottomDockSite");
			this.barBottomDockSite.DocumentDockContainer = new DevComponents.DotNetBar.DocumentDockContainer();
			this.barBottomDockSite.Name = "barBottomDockSite";
			this.barBottomDockSite.TabStop = false;
			// 
			// barLeftDockSite
			// 
			this.barLeftDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
			this.barLeftDockSite.BackColor2 = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.barLeftDockSite, "barLeftDockSite");
			this.barLeftDockSite.DocumentDockContainer = new DevComponents.DotNetBar.DocumentDockContainer();
			this.barLeftDockSite.Name = "barLeftDockSite";
			this.barLeftDockSite.TabStop = false;
			// 
			// barRightDockSite
			// 
			this.barRightDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
			this.barRightDockSite.BackColor2 = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.barRightDockSite, "barRightDockSite");
			this.barRightDockSite.DocumentDockContainer = new DevComponents.DotNetBar.DocumentDockContainer();
			this.barRightDockSite.Name = "barRightDockSite";
			this.barRightDockSite.TabStop = false;
			// 
			// dockSite2
			// 
			this.dockSite2.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
			this.dockSite2.BackColor2 = System.Drawing.Color.Transparent;
			this.dockSite2.BackColorGradientAngle = 0;
			resources.ApplyResources(this.dockSite2, "dockSite2");
			this.dockSite2.DocumentDockContainer = new DevComponents.DotNetBar.DocumentDockContainer();
			this.dockSite2.Name = "dockSite2";
			this.dockSite2.TabStop = false;
			// 
			// mCloseReminderTimer
			// 
			this.mCloseReminderTimer.Enabled = true;
			this.mCloseReminderTimer.Interval = 300000;
			this.mCloseReminderTimer.Tick += new System.EventHandler(this.mCloseReminderTimer_Tick);
			// 
			// mUpdateTimer
			// 
			this.mUpdateTimer.Interval = 1000;
			this.mUpdateTimer.Tick += new System.EventHandler(this.mUpdateTimer_Tick);
			// 
			// mFreeTrialExpiredPanel
			// 
			resources.ApplyResources(this.mFreeTrialExpiredPanel, "mFreeTrialExpiredPanel");
			this.mFreeTrialExpiredPanel.BackColor = System.Drawing.Color.Transparent;
			this.mFreeTrialExpiredPanel.Controls.Add(this.mFreeTrialExpiredButton);
			this.mFreeTrialExpiredPanel.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mFreeTrialExpiredPanel.Name = "mFreeTrialExpiredPanel";
			// 
			// mFreeTrialExpiredButton
			// 
			this.mFreeTrialExpiredButton.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.mFreeTrialExpiredButton.BackColor = System.Drawing.Color.Transparent;
			this.mFreeTrialExpiredButton.ColorTable = DevComponents.DotNetBar.eButtonColor.Office2007WithBackground;
			this.mFreeTrialExpiredButton.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mFreeTrialExpiredButton.CustomColorName = "CustomColors";
			resources.ApplyResources(this.mFreeTrialExpiredButton, "mFreeTrialExpiredButton");
			this.mFreeTrialExpiredButton.FadeEffect = false;
			this.mFreeTrialExpiredButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.mFreeTrialExpiredButton.Image = ((System.Drawing.Image)(resources.GetObject("mFreeTrialExpiredButton.Image")));
			this.mFreeTrialExpiredButton.ImagePosition = DevComponents.DotNetBar.eImagePosition.Right;
			this.mFreeTrialExpiredButton.Name = "mFreeTrialExpiredButton";
			this.mFreeTrialExpiredButton.TabStop = false;
			this.mFreeTrialExpiredButton.Click += new System.EventHandler(this.mFreeTrialExpiredButton_Click);
			// 
			// mBottomPanel
			// 
			this.mBottomPanel.BackColor = System.Drawing.Color.Transparent;
			this.mBottomPanel.Controls.Add(this.mPoweredByGartelixPic);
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
			// mMiddlePanel
			// 
			this.mMiddlePanel.BackColor = System.Drawing.Color.Transparent;
			this.mMiddlePanel.Controls.Add(this.mDestinationPanel);
			this.mMiddlePanel.Controls.Add(this.mSplitter);
			this.mMiddlePanel.Controls.Add(this.mLeftMenuPanel);
			resources.ApplyResources(this.mMiddlePanel, "mMiddlePanel");
			this.mMiddlePanel.Name = "mMiddlePanel";
			// 
			// mDestinationPanel
			// 
			this.mDestinationPanel.BackColor = System.Drawing.Color.White;
			this.mDestinationPanel.Controls.Add(this.mMainJobListPanel);
			resources.ApplyResources(this.mDestinationPanel, "mDestinationPanel");
			this.mDestinationPanel.Name = "mDestinationPanel";
			// 
			// mMainJobListPanel
			// 
			resources.ApplyResources(this.mMainJobListPanel, "mMainJobListPanel");
			this.mMainJobListPanel.BackColor = System.Drawing.Color.White;
			this.mMainJobListPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.mMainJobListPanel.DrawBorder = true;
			this.mMainJobListPanel.FillPanel = false;
			this.mMainJobListPanel.Name = "mMainJobListPanel";
			this.mMainJobListPanel.SelectColor = System.Drawing.Color.Purple;
			this.mMainJobListPanel.SelectionChanged += new Galvilix.DataClad.UI.PanelListBox.SelectionChangedEventHandler(this.mMainJobListPanel_SelectionChanged);
			// 
			// mSplitter
			// 
			this.mSplitter.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.mSplitter, "mSplitter");
			this.mSplitter.Name = "mSplitter";
			this.mSplitter.TabStop = false;
			// 
			// mLeftMenuPanel
			// 
			resources.ApplyResources(this.mLeftMenuPanel, "mLeftMenuPanel");
			this.mLeftMenuPanel.Controls.Add(this.explorerBar1);
			this.mLeftMenuPanel.Name = "mLeftMenuPanel";
			// 
			// explorerBar1
			// 
			this.explorerBar1.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolBar;
			this.explorerBar1.BackColor = System.Drawing.Color.Transparent;
			// 
			// 
			// 
			this.explorerBar1.BackStyle.BackColor = System.Drawing.Color.Transparent;
			this.explorerBar1.BackStyle.BackColor2 = System.Drawing.Color.Transparent;
			this.explorerBar1.BackStyle.BackColorGradientAngle = 90;
			this.explorerBar1.BackStyle.BackgroundImageAlpha = ((byte)(150));
			this.explorerBar1.Controls.Add(this.explorerBar2);
			this.explorerBar1.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.explorerBar1, "explorerBar1");
			this.explorerBar1.GroupImages = null;
			this.explorerBar1.Images = null;
			this.explorerBar1.Name = "explorerBar1";
			this.explorerBar1.StockStyle = DevComponents.DotNetBar.eExplorerBarStockStyle.Office2007;
			this.explorerBar1.ThemeAware = true;
			// 
			// explorerBar2
			// 
			this.explorerBar2.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolBar;
			this.explorerBar2.BackColor = System.Drawing.Color.Transparent;
			// 
			// 
			// 
			this.explorerBar2.BackStyle.BackColor = System.Drawing.Color.Transparent;
			this.explorerBar2.BackStyle.BackColor2 = System.Drawing.Color.Transparent;
			this.explorerBar2.BackStyle.BackColorGradientAngle = 45;
			this.explorerBar2.BackStyle.BackgroundImageAlpha = ((byte)(150));
			this.explorerBar2.BackStyle.BorderLeft = DevComponents.DotNetBar.eStyleBorderType.Solid;
			// 
			// 
			// 
			this.explorerBar2.ColorScheme.BarBackground = System.Drawing.Color.Silver;
			this.explorerBar2.ColorScheme.BarBackground2 = System.Drawing.Color.White;
			this.explorerBar2.ColorScheme.BarCaptionBackground = System.Drawing.Color.White;
			this.explorerBar2.ColorScheme.BarCaptionBackground2 = System.Drawing.Color.Silver;
			this.explorerBar2.ColorScheme.BarCaptionText = System.Drawing.Color.Black;
			this.explorerBar2.ColorScheme.BarDockedBorder = System.Drawing.Color.Transparent;
			this.explorerBar2.ColorScheme.BarFloatingBorder = System.Drawing.Color.Transparent;
			this.explorerBar2.ColorScheme.BarPopupBackground = System.Drawing.Color.White;
			this.explorerBar2.ColorScheme.BarPopupBorder = System.Drawing.Color.Silver;
			this.explorerBar2.ColorScheme.CustomizeBackground = System.Drawing.Color.Transparent;
			this.explorerBar2.ColorScheme.CustomizeBackground2 = System.Drawing.Color.Transparent;
			this.explorerBar2.ColorScheme.CustomizeText = System.Drawing.Color.Black;
			this.explorerBar2.ColorScheme.DockSiteBackColor = System.Drawing.Color.Transparent;
			this.explorerBar2.ColorScheme.DockSiteBackColor2 = System.Drawing.Color.Transparent;
			this.explorerBar2.ColorScheme.ExplorerBarBackground = System.Drawing.Color.Transparent;
			this.explorerBar2.ColorScheme.ExplorerBarBackground2 = System.Drawing.Color.Transparent;
			this.explorerBar2.ColorScheme.ItemBackground = System.Drawing.Color.Silver;
			this.explorerBar2.ColorScheme.ItemBackground2 = System.Drawing.Color.White;
			this.explorerBar2.ColorScheme.ItemBackgroundGradientAngle = 50;
			this.explorerBar2.ColorScheme.ItemCheckedBackground = System.Drawing.Color.LightSteelBlue;
			this.explorerBar2.ColorScheme.ItemCheckedBackground2 = System.Drawing.Color.White;
			this.explorerBar2.ColorScheme.ItemCheckedBorder = System.Drawing.Color.Silver;
			this.explorerBar2.ColorScheme.ItemCheckedText = System.Drawing.Color.Black;
			this.explorerBar2.ColorScheme.ItemDisabledText = System.Drawing.Color.Gray;
			this.explorerBar2.ColorScheme.ItemExpandedBackground = System.Drawing.Color.LightSteelBlue;
			this.explorerBar2.ColorScheme.ItemExpandedBackground2 = System.Drawing.Color.White;
			this.explorerBar2.ColorScheme.ItemExpandedBorder = System.Drawing.Color.Silver;
			this.explorerBar2.ColorScheme.ItemExpandedText = System.Drawing.Color.Black;
			this.explorerBar2.ColorScheme.ItemHotBackground = System.Drawing.Color.LightSteelBlue;
			this.explorerBar2.ColorScheme.ItemHotBackground2 = System.Drawing.Color.White;
			this.explorerBar2.ColorScheme.ItemHotBorder = System.Drawing.Color.Silver;
			this.explorerBar2.ColorScheme.ItemHotText = System.Drawing.Color.Black;
			this.explorerBar2.ColorScheme.ItemPressedBackground = System.Drawing.Color.LightSteelBlue;
			this.explorerBar2.ColorScheme.ItemPressedBackground2 = System.Drawing.Color.White;
			this.explorerBar2.ColorScheme.ItemPressedBorder = System.Drawing.Color.Silver;
			this.explorerBar2.ColorScheme.ItemPressedText = System.Drawing.Color.Black;
			this.explorerBar2.ColorScheme.ItemSeparator = System.Drawing.Color.Silver;
			this.explorerBar2.ColorScheme.ItemSeparatorShade = System.Drawing.Color.Empty;
			this.explorerBar2.ColorScheme.ItemText = System.Drawing.Color.Black;
			this.explorerBar2.ColorScheme.MenuBackground = System.Drawing.Color.Silver;
			this.explorerBar2.ColorScheme.MenuBackground2 = System.Drawing.Color.White;
			this.explorerBar2.ColorScheme.MenuBarBackground = System.Drawing.Color.Silver;
			this.explorerBar2.ColorScheme.MenuBarBackground2 = System.Drawing.Color.White;
			this.explorerBar2.ColorScheme.MenuSide = System.Drawing.Color.Silver;
			this.explorerBar2.ColorScheme.MenuSide2 = System.Drawing.Color.Silver;
			this.explorerBar2.ColorScheme.PanelBackground = System.Drawing.Color.Transparent;
			this.explorerBar2.ColorScheme.PanelBackground2 = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.explorerBar2, "explorerBar2");
			this.explorerBar2.GroupImages = null;
			this.explorerBar2.Groups.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.mBackupRestoreGroup,
            this.mProviderInstanceGroup,
            this.mOtherToolsGroup});
			this.explorerBar2.Images = null;
			this.explorerBar2.Name = "explorerBar2";
			// 
			// mBackupRestoreGroup
			// 
			// 
			// 
			// 
			this.mBackupRestoreGroup.BackStyle.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(245)))));
			this.mBackupRestoreGroup.BackStyle.BorderBottomWidth = 1;
			this.mBackupRestoreGroup.BackStyle.BorderColor = System.Drawing.Color.White;
			this.mBackupRestoreGroup.BackStyle.BorderLeft = DevComponents.DotNetBar.eStyleBorderType.Solid;
			this.mBackupRestoreGroup.BackStyle.BorderLeftWidth = 1;
			this.mBackupRestoreGroup.BackStyle.BorderRight = DevComponents.DotNetBar.eStyleBorderType.Solid;
			this.mBackupRestoreGroup.BackStyle.BorderRightWidth = 1;
			this.mBackupRestoreGroup.CanCustomize = false;
			this.mBackupRestoreGroup.ExpandBorderColor = System.Drawing.Color.Silver;
			this.mBackupRestoreGroup.Expanded = true;
			this.mBackupRestoreGroup.ExpandForeColor = System.Drawing.SystemColors.ControlText;
			this.mBackupRestoreGroup.ExpandHotBorderColor = System.Drawing.Color.DimGray;
			this.mBackupRestoreGroup.ExpandHotForeColor = System.Drawing.SystemColors.ControlText;
			this.mBackupRestoreGroup.Name = "mBackupRestoreGroup";
			this.mBackupRestoreGroup.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.mCreateSyncButtonItem,
            this.mPauseSyncJobsButtonItem});
			resources.ApplyResources(this.mBackupRestoreGroup, "mBackupRestoreGroup");
			// 
			// 
			// 
			this.mBackupRestoreGroup.TitleHotStyle.BackColor = System.Drawing.Color.LightSteelBlue;
			this.mBackupRestoreGroup.TitleHotStyle.BackColor2 = System.Drawing.Color.LightSteelBlue;
			this.mBackupRestoreGroup.TitleHotStyle.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.mBackupRestoreGroup.TitleHotStyle.TextColor = System.Drawing.Color.Black;
			// 
			// 
			// 
			this.mBackupRestoreGroup.TitleStyle.BackColor = System.Drawing.Color.White;
			this.mBackupRestoreGroup.TitleStyle.BackColor2 = System.Drawing.Color.LightSteelBlue;
			this.mBackupRestoreGroup.TitleStyle.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.mBackupRestoreGroup.TitleStyle.TextColor = System.Drawing.SystemColors.ControlText;
			// 
			// mCreateSyncButtonItem
			// 
			this.mCreateSyncButtonItem.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.mCreateSyncButtonItem.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
			this.mCreateSyncButtonItem.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mCreateSyncButtonItem.ForeColor = System.Drawing.Color.Black;
			this.mCreateSyncButtonItem.HotForeColor = System.Drawing.Color.Black;
			this.mCreateSyncButtonItem.Image = ((System.Drawing.Image)(resources.GetObject("mCreateSyncButtonItem.Image")));
			this.mCreateSyncButtonItem.ImagePaddingHorizontal = 8;
			this.mCreateSyncButtonItem.Name = "mCreateSyncButtonItem";
			this.mCreateSyncButtonItem.PopupSide = DevComponents.DotNetBar.ePopupSide.Left;
			resources.ApplyResources(this.mCreateSyncButtonItem, "mCreateSyncButtonItem");
			this.mCreateSyncButtonItem.Click += new System.EventHandler(this.mCreateSyncJobButtonItem_Click);
			// 
			// mPauseSyncJobsButtonItem
			// 
			this.mPauseSyncJobsButtonItem.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.mPauseSyncJobsButtonItem.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
			this.mPauseSyncJobsButtonItem.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mPauseSyncJobsButtonItem.ForeColor = System.Drawing.Color.Black;
			this.mPauseSyncJobsButtonItem.HotForeColor = System.Drawing.Color.Black;
			this.mPauseSyncJobsButtonItem.Image = ((System.Drawing.Image)(resources.GetObject("mPauseSyncJobsButtonItem.Image")));
			this.mPauseSyncJobsButtonItem.ImagePaddingHorizontal = 8;
			this.mPauseSyncJobsButtonItem.Name = "mPauseSyncJobsButtonItem";
			this.mPauseSyncJobsButtonItem.PopupSide = DevComponents.DotNetBar.ePopupSide.Left;
			resources.ApplyResources(this.mPauseSyncJobsButtonItem, "mPauseSyncJobsButtonItem");
			this.mPauseSyncJobsButtonItem.Click += new System.EventHandler(this.mPauseSyncJobsButtonItem_Click);
			// 
			// mProviderInstanceGroup
			// 
			// 
			// 
			// 
			this.mProviderInstanceGroup.BackStyle.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(245)))));
			this.mProviderInstanceGroup.BackStyle.BorderBottomWidth = 1;
			this.mProviderInstanceGroup.BackStyle.BorderColor = System.Drawing.Color.White;
			this.mProviderInstanceGroup.BackStyle.BorderLeft = DevComponents.DotNetBar.eStyleBorderType.Solid;
			this.mProviderInstanceGroup.BackStyle.BorderLeftWidth = 1;
			this.mProviderInstanceGroup.BackStyle.BorderRight = DevComponents.DotNetBar.eStyleBorderType.Solid;
			this.mProviderInstanceGroup.BackStyle.BorderRightWidth = 1;
			this.mProviderInstanceGroup.CanCustomize = false;
			this.mProviderInstanceGroup.ExpandBorderColor = System.Drawing.Color.Silver;
			this.mProviderInstanceGroup.Expanded = true;
			this.mProviderInstanceGroup.ExpandForeColor = System.Drawing.SystemColors.ControlText;
			this.mProviderInstanceGroup.ExpandHotBorderColor = System.Drawing.Color.DimGray;
			this.mProviderInstanceGroup.ExpandHotForeColor = System.Drawing.SystemColors.ControlText;
			this.mProviderInstanceGroup.Name = "mProviderInstanceGroup";
			this.mProviderInstanceGroup.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.mSyncNowButtonItem,
            this.mRemoveBackupButtonItem,
            this.mViewDeletedFilesButtonItem});
			resources.ApplyResources(this.mProviderInstanceGroup, "mProviderInstanceGroup");
			// 
			// 
			// 
			this.mProviderInstanceGroup.TitleHotStyle.BackColor = System.Drawing.Color.LightSteelBlue;
			this.mProviderInstanceGroup.TitleHotStyle.BackColor2 = System.Drawing.Color.LightSteelBlue;
			this.mProviderInstanceGroup.TitleHotStyle.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.mProviderInstanceGroup.TitleHotStyle.TextColor = System.Drawing.Color.Black;
			// 
			// 
			// 
			this.mProviderInstanceGroup.TitleStyle.BackColor = System.Drawing.Color.White;
			this.mProviderInstanceGroup.TitleStyle.BackColor2 = System.Drawing.Color.LightSteelBlue;
			this.mProviderInstanceGroup.TitleStyle.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.mProviderInstanceGroup.TitleStyle.TextColor = System.Drawing.SystemColors.ControlText;
			this.mProviderInstanceGroup.Visible = false;
			// 
			// mSyncNowButtonItem
			// 
			this.mSyncNowButtonItem.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.mSyncNowButtonItem.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mSyncNowButtonItem.ForeColor = System.Drawing.Color.Black;
			this.mSyncNowButtonItem.HotForeColor = System.Drawing.Color.Black;
			this.mSyncNowButtonItem.Image = ((System.Drawing.Image)(resources.GetObject("mSyncNowButtonItem.Image")));
			this.mSyncNowButtonItem.ImagePaddingHorizontal = 8;
			this.mSyncNowButtonItem.Name = "mSyncNowButtonItem";
			this.mSyncNowButtonItem.PopupSide = DevComponents.DotNetBar.ePopupSide.Left;
			resources.ApplyResources(this.mSyncNowButtonItem, "mSyncNowButtonItem");
			this.mSyncNowButtonItem.Click += new System.EventHandler(this.mSyncNowButtonItem_Click);
			// 
			// mRemoveBackupButtonItem
			// 
			this.mRemoveBackupButtonItem.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.mRemoveBackupButtonItem.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
			this.mRemoveBackupButtonItem.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mRemoveBackupButtonItem.ForeColor = System.Drawing.Color.Black;
			this.mRemoveBackupButtonItem.HotForeColor = System.Drawing.Color.Black;
			this.mRemoveBackupButtonItem.Image = ((System.Drawing.Image)(resources.GetObject("mRemoveBackupButtonItem.Image")));
			this.mRemoveBackupButtonItem.ImagePaddingHorizontal = 8;
			this.mRemoveBackupButtonItem.Name = "mRemoveBackupButtonItem";
			this.mRemoveBackupButtonItem.PopupSide = DevComponents.DotNetBar.ePopupSide.Left;
			resources.ApplyResources(this.mRemoveBackupButtonItem, "mRemoveBackupButtonItem");
			this.mRemoveBackupButtonItem.Click += new System.EventHandler(this.mRemoveSyncButtonItem_Click);
			// 
			// mViewDeletedFilesButtonItem
			// 
			this.mViewDeletedFilesButtonItem.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.mViewDeletedFilesButtonItem.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
			this.mViewDeletedFilesButtonItem.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mViewDeletedFilesButtonItem.ForeColor = System.Drawing.Color.Black;
			this.mViewDeletedFilesButtonItem.HotForeColor = System.Drawing.Color.Black;
			this.mViewDeletedFilesButtonItem.Image = ((System.Drawing.Image)(resources.GetObject("mViewDeletedFilesButtonItem.Image")));
			this.mViewDeletedFilesButtonItem.ImagePaddingHorizontal = 8;
			this.mViewDeletedFilesButtonItem.Name = "mViewDeletedFilesButtonItem";
			this.mViewDeletedFilesButtonItem.PopupSide = DevComponents.DotNetBar.ePopupSide.Left;
			resources.ApplyResources(this.mViewDeletedFilesButtonItem, "mViewDeletedFilesButtonItem");
			this.mViewDeletedFilesButtonItem.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mViewDeletedFilesButtonItem_MouseDown);
			this.mViewDeletedFilesButtonItem.Click += new System.EventHandler(this.mViewDeletedFilesButtonItem_Click);
			// 
			// mOtherToolsGroup
			// 
			// 
			// 
			// 
			this.mOtherToolsGroup.BackStyle.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(245)))));
			this.mOtherToolsGroup.BackStyle.BorderBottomWidth = 1;
			this.mOtherToolsGroup.BackStyle.BorderColor = System.Drawing.Color.White;
			this.mOtherToolsGroup.BackStyle.BorderLeft = DevComponents.DotNetBar.eStyleBorderType.Solid;
			this.mOtherToolsGroup.BackStyle.BorderLeftWidth = 1;
			this.mOtherToolsGroup.BackStyle.BorderRight = DevComponents.DotNetBar.eStyleBorderType.Solid;
			this.mOtherToolsGroup.BackStyle.BorderRightWidth = 1;
			this.mOtherToolsGroup.ExpandBorderColor = System.Drawing.Color.Silver;
			this.mOtherToolsGroup.Expanded = true;
			this.mOtherToolsGroup.ExpandForeColor = System.Drawing.SystemColors.ControlText;
			this.mOtherToolsGroup.ExpandHotBorderColor = System.Drawing.Color.DimGray;
			this.mOtherToolsGroup.ExpandHotForeColor = System.Drawing.SystemColors.ControlText;
			this.mOtherToolsGroup.Name = "mOtherToolsGroup";
			this.mOtherToolsGroup.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.mAutoBackupProduct,
            this.mGartelixShareProduct});
			resources.ApplyResources(this.mOtherToolsGroup, "mOtherToolsGroup");
			// 
			// 
			// 
			this.mOtherToolsGroup.TitleHotStyle.BackColor = System.Drawing.Color.LightSteelBlue;
			this.mOtherToolsGroup.TitleHotStyle.BackColor2 = System.Drawing.Color.LightSteelBlue;
			this.mOtherToolsGroup.TitleHotStyle.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.mOtherToolsGroup.TitleHotStyle.TextColor = System.Drawing.Color.Black;
			// 
			// 
			// 
			this.mOtherToolsGroup.TitleStyle.BackColor = System.Drawing.Color.White;
			this.mOtherToolsGroup.TitleStyle.BackColor2 = System.Drawing.Color.LightSteelBlue;
			this.mOtherToolsGroup.TitleStyle.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.mOtherToolsGroup.TitleStyle.TextColor = System.Drawing.SystemColors.ControlText;
			// 
			// mAutoBackupProduct
			// 
			this.mAutoBackupProduct.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.mAutoBackupProduct.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mAutoBackupProduct.ForeColor = System.Drawing.Color.Black;
			this.mAutoBackupProduct.HotForeColor = System.Drawing.Color.Black;
			this.mAutoBackupProduct.Image = ((System.Drawing.Image)(resources.GetObject("mAutoBackupProduct.Image")));
			this.mAutoBackupProduct.ImagePaddingHorizontal = 8;
			this.mAutoBackupProduct.Name = "mAutoBackupProduct";
			this.mAutoBackupProduct.PopupSide = DevComponents.DotNetBar.ePopupSide.Left;
			resources.ApplyResources(this.mAutoBackupProduct, "mAutoBackupProduct");
			this.mAutoBackupProduct.Click += new System.EventHandler(this.mAutoBackupProduct_Click);
			// 
			// mGartelixShareProduct
			// 
			this.mGartelixShareProduct.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.mGartelixShareProduct.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mGartelixShareProduct.ForeColor = System.Drawing.Color.Black;
			this.mGartelixShareProduct.HotForeColor = System.Drawing.Color.Black;
			this.mGartelixShareProduct.Image = ((System.Drawing.Image)(resources.GetObject("mGartelixShareProduct.Image")));
			this.mGartelixShareProduct.ImagePaddingHorizontal = 8;
			this.mGartelixShareProduct.Name = "mGartelixShareProduct";
			this.mGartelixShareProduct.PopupSide = DevComponents.DotNetBar.ePopupSide.Left;
			resources.ApplyResources(this.mGartelixShareProduct, "mGartelixShareProduct");
			this.mGartelixShareProduct.Click += new System.EventHandler(this.mGartelixShareProduct_Click);
			// 
			// dockSite3
			// 
			this.dockSite3.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
			resources.ApplyResources(this.dockSite3, "dockSite3");
			this.dockSite3.Name = "dockSite3";
			this.dockSite3.TabStop = false;
			// 
			// dockSite4
			// 
			this.dockSite4.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
			resources.ApplyResources(this.dockSite4, "dockSite4");
			this.dockSite4.Name = "dockSite4";
			this.dockSite4.TabStop = false;
			// 
			// dockSite5
			// 
			this.dockSite5.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
			this.dockSite5.Controls.Add(this.mMainMenu);
			resources.ApplyResources(this.dockSite5, "dockSite5");
			this.dockSite5.Name = "dockSite5";
			this.dockSite5.TabStop = false;
			// 
			// dockSite6
			// 
			this.dockSite6.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
			resources.ApplyResources(this.dockSite6, "dockSite6");
			this.dockSite6.Name = "dockSite6";
			this.dockSite6.TabStop = false;
			// 
			// mMainMenu
			// 
			resources.ApplyResources(this.mMainMenu, "mMainMenu");
			this.mMainMenu.AccessibleRole = System.Windows.Forms.AccessibleRole.MenuBar;
			this.mMainMenu.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			// 
			// 
			// 
			this.mMainMenu.ColorScheme.BarBackground = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
			this.mMainMenu.ColorScheme.BarBackground2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.mMainMenu.ColorScheme.BarCaptionBackground = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.mMainMenu.ColorScheme.BarCaptionBackground2 = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
			this.mMainMenu.ColorScheme.BarCaptionInactiveText = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
			this.mMainMenu.ColorScheme.BarCaptionText = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.mMainMenu.ColorScheme.BarDockedBorder = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.mMainMenu.ColorScheme.BarFloatingBorder = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.mMainMenu.ColorScheme.BarPopupBackground = System.Drawing.Color.FromArgb(((int)(((byte)(251)))), ((int)(((byte)(250)))), ((int)(((byte)(251)))));
			this.mMainMenu.ColorScheme.BarPopupBorder = System.Drawing.Color.FromArgb(((int)(((byte)(126)))), ((int)(((byte)(126)))), ((int)(((byte)(129)))));
			this.mMainMenu.ColorScheme.BarStripeColor = System.Drawing.Color.FromArgb(((int)(((byte)(179)))), ((int)(((byte)(179)))), ((int)(((byte)(182)))));
			this.mMainMenu.ColorScheme.CustomizeText = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.mMainMenu.ColorScheme.DockSiteBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
			this.mMainMenu.ColorScheme.DockSiteBackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.mMainMenu.ColorScheme.ExplorerBarBackground = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.mMainMenu.ColorScheme.ExplorerBarBackground2 = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.mMainMenu.ColorScheme.ItemCheckedBackground = System.Drawing.Color.FromArgb(((int)(((byte)(176)))), ((int)(((byte)(196)))), ((int)(((byte)(222)))));
			this.mMainMenu.ColorScheme.ItemCheckedBackground2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.mMainMenu.ColorScheme.ItemCheckedBorder = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
			this.mMainMenu.ColorScheme.ItemCheckedText = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.mMainMenu.ColorScheme.ItemDisabledText = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
			this.mMainMenu.ColorScheme.ItemExpandedBackground = System.Drawing.Color.FromArgb(((int)(((byte)(176)))), ((int)(((byte)(196)))), ((int)(((byte)(222)))));
			this.mMainMenu.ColorScheme.ItemExpandedBackground2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.mMainMenu.ColorScheme.ItemExpandedBorder = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
			this.mMainMenu.ColorScheme.ItemExpandedShadow = System.Drawing.Color.FromArgb(((int)(((byte)(176)))), ((int)(((byte)(196)))), ((int)(((byte)(222)))));
			this.mMainMenu.ColorScheme.ItemExpandedText = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.mMainMenu.ColorScheme.ItemHotBackground = System.Drawing.Color.FromArgb(((int)(((byte)(176)))), ((int)(((byte)(196)))), ((int)(((byte)(222)))));
			this.mMainMenu.ColorScheme.ItemHotBackground2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.mMainMenu.ColorScheme.ItemHotBorder = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
			this.mMainMenu.ColorScheme.ItemHotText = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.mMainMenu.ColorScheme.ItemPressedBackground = System.Drawing.Color.FromArgb(((int)(((byte)(176)))), ((int)(((byte)(196)))), ((int)(((byte)(222)))));
			this.mMainMenu.ColorScheme.ItemPressedBackground2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.mMainMenu.ColorScheme.ItemPressedBorder = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
			this.mMainMenu.ColorScheme.ItemPressedText = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.mMainMenu.ColorScheme.ItemSeparator = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
			this.mMainMenu.ColorScheme.ItemText = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.mMainMenu.ColorScheme.MenuBackground = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
			this.mMainMenu.ColorScheme.MenuBackground2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.mMainMenu.ColorScheme.MenuBarBackground = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
			this.mMainMenu.ColorScheme.MenuBarBackground2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.mMainMenu.ColorScheme.MenuBorder = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
			this.mMainMenu.ColorScheme.MenuSide = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
			this.mMainMenu.ColorScheme.MenuSide2 = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
			this.mMainMenu.DockedBorderStyle = DevComponents.DotNetBar.eBorderType.NoBorder;
			this.mMainMenu.DockSide = DevComponents.DotNetBar.eDockSide.Top;
			this.mMainMenu.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.mActionsMenu,
            this.mSettingsMenu,
            this.mHelpMenu});
			this.mMainMenu.MenuBar = true;
			this.mMainMenu.Name = "mMainMenu";
			this.mMainMenu.Stretch = true;
			this.mMainMenu.Style = DevComponents.DotNetBar.eDotNetBarStyle.OfficeXP;
			this.mMainMenu.TabNavigation = true;
			this.mMainMenu.TabStop = false;
			// 
			// mActionsMenu
			// 
			this.mActionsMenu.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.mActionsMenu.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mActionsMenu.GlobalName = "mActionsMenu";
			this.mActionsMenu.HotForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.mActionsMenu.Image = ((System.Drawing.Image)(resources.GetObject("mActionsMenu.Image")));
			this.mActionsMenu.ImagePaddingHorizontal = 8;
			this.mActionsMenu.Name = "mActionsMenu";
			this.mActionsMenu.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.mVerifyBackupsMenuItem,
            this.mCloseMenuItem});
			resources.ApplyResources(this.mActionsMenu, "mActionsMenu");
			// 
			// mVerifyBackupsMenuItem
			// 
			this.mVerifyBackupsMenuItem.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.mVerifyBackupsMenuItem.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mVerifyBackupsMenuItem.GlobalName = "mVerifyBackupsMenuItem";
			this.mVerifyBackupsMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("mVerifyBackupsMenuItem.Image")));
			this.mVerifyBackupsMenuItem.ImagePaddingHorizontal = 8;
			this.mVerifyBackupsMenuItem.Name = "mVerifyBackupsMenuItem";
			resources.ApplyResources(this.mVerifyBackupsMenuItem, "mVerifyBackupsMenuItem");
			// 
			// mCloseMenuItem
			// 
			this.mCloseMenuItem.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.mCloseMenuItem.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mCloseMenuItem.GlobalName = "mCloseMenuItem";
			this.mCloseMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("mCloseMenuItem.Image")));
			this.mCloseMenuItem.ImagePaddingHorizontal = 8;
			this.mCloseMenuItem.Name = "mCloseMenuItem";
			resources.ApplyResources(this.mCloseMenuItem, "mCloseMenuItem");
			// 
			// mSettingsMenu
			// 
			this.mSettingsMenu.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.mSettingsMenu.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mSettingsMenu.GlobalName = "mSettingsMenu";
			this.mSettingsMenu.HotForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.mSettingsMenu.Image = ((System.Drawing.Image)(resources.GetObject("mSettingsMenu.Image")));
			this.mSettingsMenu.ImagePaddingHorizontal = 8;
			this.mSettingsMenu.Name = "mSettingsMenu";
			this.mSettingsMenu.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.mShowAlertsMenuItem});
			resources.ApplyResources(this.mSettingsMenu, "mSettingsMenu");
			// 
			// mShowAlertsMenuItem
			// 
			this.mShowAlertsMenuItem.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.mShowAlertsMenuItem.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mShowAlertsMenuItem.GlobalName = "mShowAlertsMenuItem";
			this.mShowAlertsMenuItem.ImagePaddingHorizontal = 8;
			this.mShowAlertsMenuItem.Name = "mShowAlertsMenuItem";
			resources.ApplyResources(this.mShowAlertsMenuItem, "mShowAlertsMenuItem");
			// 
			// mHelpMenu
			// 
			this.mHelpMenu.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.mHelpMenu.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mHelpMenu.GlobalName = "mHelpMenu";
			this.mHelpMenu.HotForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.mHelpMenu.Image = ((System.Drawing.Image)(resources.GetObject("mHelpMenu.Image")));
			this.mHelpMenu.ImagePaddingHorizontal = 8;
			this.mHelpMenu.Name = "mHelpMenu";
			this.mHelpMenu.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.mRegisterMenuItem,
            this.mPurchaseMenuItem,
            this.mSendFeedbackMenuItem,
            this.mCheckUpdatesMenuItem,
            this.mViewHelpMenuItem,
            this.mAboutMenuItem});
			resources.ApplyResources(this.mHelpMenu, "mHelpMenu");
			// 
			// mRegisterMenuItem
			// 
			this.mRegisterMenuItem.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.mRegisterMenuItem.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mRegisterMenuItem.GlobalName = "mRegisterMenuItem";
			this.mRegisterMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("mRegisterMenuItem.Image")));
			this.mRegisterMenuItem.ImagePaddingHorizontal = 8;
			this.mRegisterMenuItem.Name = "mRegisterMenuItem";
			resources.ApplyResources(this.mRegisterMenuItem, "mRegisterMenuItem");
			// 
			// mPurchaseMenuItem
			// 
			this.mPurchaseMenuItem.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.mPurchaseMenuItem.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mPurchaseMenuItem.GlobalName = "mPurchaseMenuItem";
			this.mPurchaseMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("mPurchaseMenuItem.Image")));
			this.mPurchaseMenuItem.ImagePaddingHorizontal = 8;
			this.mPurchaseMenuItem.Name = "mPurchaseMenuItem";
			resources.ApplyResources(this.mPurchaseMenuItem, "mPurchaseMenuItem");
			// 
			// mSendFeedbackMenuItem
			// 
			this.mSendFeedbackMenuItem.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.mSendFeedbackMenuItem.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mSendFeedbackMenuItem.GlobalName = "mSendFeedbackMenuItem";
			this.mSendFeedbackMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("mSendFeedbackMenuItem.Image")));
			this.mSendFeedbackMenuItem.ImagePaddingHorizontal = 8;
			this.mSendFeedbackMenuItem.Name = "mSendFeedbackMenuItem";
			resources.ApplyResources(this.mSendFeedbackMenuItem, "mSendFeedbackMenuItem");
			// 
			// mCheckUpdatesMenuItem
			// 
			this.mCheckUpdatesMenuItem.GlobalName = "mCheckUpdatesMenuItem";
			this.mCheckUpdatesMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("mCheckUpdatesMenuItem.Image")));
			this.mCheckUpdatesMenuItem.ImagePaddingHorizontal = 8;
			this.mCheckUpdatesMenuItem.Name = "mCheckUpdatesMenuItem";
			resources.ApplyResources(this.mCheckUpdatesMenuItem, "mCheckUpdatesMenuItem");
			// 
			// mViewHelpMenuItem
			// 
			this.mViewHelpMenuItem.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.mViewHelpMenuItem.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mViewHelpMenuItem.GlobalName = "mViewHelpMenuItem";
			this.mViewHelpMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("mViewHelpMenuItem.Image")));
			this.mViewHelpMenuItem.ImagePaddingHorizontal = 8;
			this.mViewHelpMenuItem.Name = "mViewHelpMenuItem";
			resources.ApplyResources(this.mViewHelpMenuItem, "mViewHelpMenuItem");
			// 
			// mAboutMenuItem
			// 
			this.mAboutMenuItem.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.mAboutMenuItem.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mAboutMenuItem.GlobalName = "mAboutMenuItem";
			this.mAboutMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("mAboutMenuItem.Image")));
			this.mAboutMenuItem.ImagePaddingHorizontal = 8;
			this.mAboutMenuItem.Name = "mAboutMenuItem";
			resources.ApplyResources(this.mAboutMenuItem, "mAboutMenuItem");
			// 
			// MainForm2
			// 
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Controls.Add(this.mFreeTrialExpiredPanel);
			this.Controls.Add(this.mMiddlePanel);
			this.Controls.Add(this.mTopPanel);
			this.Controls.Add(this.barBottomDockSite);
			this.Controls.Add(this.barLeftDockSite);
			this.Controls.Add(this.barRightDockSite);
			this.Controls.Add(this.dockSite2);
			this.Controls.Add(this.mBottomPanel);
			this.Controls.Add(this.dockSite3);
			this.Controls.Add(this.dockSite4);
			this.Controls.Add(this.dockSite5);
			this.Controls.Add(this.dockSite6);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MainForm2";
			this.Deactivate += new System.EventHandler(this.MainForm2_Deactivate);
			this.Load += new System.EventHandler(this.MainForm2_Load);
			this.Closed += new System.EventHandler(this.MainForm22_Closed);
			this.Activated += new System.EventHandler(this.MainForm2_Activated);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm2_FormClosed);
			this.mTopPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.mGartelixPictureBox)).EndInit();
			this.mFreeTrialExpiredPanel.ResumeLayout(false);
			this.mBottomPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.mPoweredByGartelixPic)).EndInit();
			this.mMiddlePanel.ResumeLayout(false);
			this.mDestinationPanel.ResumeLayout(false);
			this.mLeftMenuPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.explorerBar1)).EndInit();
			this.explorerBar1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.explorerBar2)).EndInit();
			this.dockSite5.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.mMainMenu)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		
		public AutoSyncMonitorShell Shell
		{
			get{ return mShell; }
		}

		#region Properties

		/// <summary>
		/// Reflects bSyncsPaused, so it is only as current as the last mUpdateTimer tick, which
		/// comes once a second.
		/// </summary>
		public bool SyncsPaused       
		{
			get{ return bSyncsPaused; }
		}

		/// <summary>
		/// Follows the Activated and Deactivate events; it stays false until the form is first
		/// activated.
		/// </summary>
		public bool IsActive
		{
			get{ return isActive; }
		}
		#endregion

		/// <summary>
		/// Returns the same instance whose ProvidersHash LoadProviderConfigInfo2 fills during Load,
		/// so callers before Load see none of the providers this form adds.
		/// </summary>
		public Galvilix.BMU.Configuration.WizardConfigInfo GetConfigInfo()
		{
			return this.mConfigInfo;
		}

		/// <summary>
		/// Set-only hook for the create-sync action; mCreateSyncJobButtonItem_Click posts it with
		/// BeginInvoke and only logs an error while it is null.
		/// </summary>
		public DelegateLaunchWizard OnLaunchWizard
		{
			set{mDelegateLaunchWizard = value;}
		}

		private int mNumRestarts = 0;
		private bool bRestarting = false;
		public bool Restarting
		{
			get{return bRestarting;}
			set{bRestarting = value;}
		}

		/// <summary>
		/// Panel last painted as selected; UpdateProviderInstanceDetails resets its Color to white
		/// when another panel is chosen.
		/// </summary>
		private JobItemPanel lastProviderInstanceSelected = null;
		
		/// <summary>
		/// Sets the UI culture before InitializeComponent so that ApplyResources loads the
		/// localized control resources. The CurrentUICulture app setting must be present, because a
		/// null culture name makes the CultureInfo constructor throw. DoBranding runs last because
		/// it overrides the images, colors and texts that the designer code set.
		/// </summary>
		public MainForm2( AutoSyncMonitorShell shell )
		{
			Thread.CurrentThread.CurrentUICulture =
				new CultureInfo( ConfigurationManager.AppSettings[ "CurrentUICulture" ] );
			this.mShell = shell;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			DoBranding();
		}

		/// <summary>
		/// Same setup without a shell; everything that goes through mShell needs the other
		/// constructor.
		/// </summary>
		public MainForm2( String[] args )
		{
			Thread.CurrentThread.CurrentUICulture =
				new CultureInfo( ConfigurationManager.AppSettings[ "CurrentUICulture" ] );
			InitializeComponent();
			DoBranding();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The facade events would otherwise keep references to this form after disposal. If
			// Load never ran, the delegate fields are null and the -= operations do nothing.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}

				AutoSyncShell.Instance.Facade.OnJobAdded -= this.mJobAddedDelegate;
				AutoSyncShell.Instance.Facade.OnJobDeleted -= this.mJobDeletedDelegate;
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// Applies branding during construction, before Load, in this order: window chrome; then
		/// the optional custom background, which also restyles the splitter, main menu bar and
		/// explorer bar; then images, list and button colors, the product name and the two
		/// companion-app buttons. Both visibility flags are read with defaults, so the first
		/// companion button is shown and the second hidden when the brand sets neither.
		/// </summary>
		private void DoBranding()
		{
			Branding brand = Branding.Instance;
			brand.SetFont( this );
			brand.SetWindowName( this, Branding.NameType.Client );
			brand.SetWindowIcon( this, Branding.IconType.Main );

			bool showMenuIcons = brand.GetValue( Branding.Config.ShowMenuIcons, true );
			if( showMenuIcons == false )
			{
				this.RemoveMenuIcons();
			}

			bool setBackground = brand.SetWindowBackground( this );
			if( setBackground == true )
			{
				brand.SetBackColor( this.mSplitter, Branding.ColorType.SplitBar );

				this.mDotNetBarManager.ForceDefinitionLoad();
				brand.SetMainMenuBar( this.mDotNetBarManager, showMenuIcons );
				brand.SetExplorerBarMenu( this.explorerBar2 );
			}

			brand.SetImage( this.mTopPanel,							Branding.ImageType.TopBarUp );
			brand.SetAppLogo( this.mGartelixPictureBox,				Branding.ImageType.Logo );
			brand.SetImage( this.mPoweredByGartelixPic,				Branding.ImageType.CornerUp );

			this.mDestinationListBoxBackColor = brand.GetColor( Branding.ColorType.FolderListBackground );
			this.mDestinationPanelSelectColor = brand.GetColor( Branding.ColorType.SelectTextBox );
			// Needs both list colors above already read, since it chooses the list colors from
			// them.
			this.SetDetailPanelSelection();

			// Free Trial Expired button
			brand.SetImage( this.mFreeTrialExpiredButton );
			this.mFreeTrialExpiredButtonTextColor = brand.GetColor( Branding.ColorType.FreeTrialExpiredButtonText );
			// Needs mFreeTrialExpiredButtonTextColor set first; the button's CustomColorName of
			// CustomColors selects the table this call registers.
			this.SetCustomColors();

			this.mProductName = brand.GetName( Branding.NameType.Client );
			this.mBackupRestoreGroup.Text = this.mProductName;

			// AutoBackup
			this.mAutoBackup = brand.GetName( Branding.NameType.AutoBackup );
			this.mAutoBackupPro = brand.GetName( Branding.NameType.AutoBackupPro );

			bool visible = brand.GetValue( Branding.Config.VisibleAutoBackup, true );
			if( visible == true )
			{
				this.mAutoBackupProduct.Visible = true;
				this.mAutoBackupProduct.Text = this.mAutoBackup;
				brand.SetImage( this.mAutoBackupProduct,	Branding.ImageType.RightBarAutoBackup );
			}
			else
			{
				this.mAutoBackupProduct.Visible = false;
			}

			// Gartelix Share
			this.mGartelixShare = brand.GetName( Branding.NameType.GartelixShare );

			visible = brand.GetValue( Branding.Config.VisibleGartelixShare, false );
			if( visible == true )
			{
				this.mGartelixShareProduct.Visible = true;
				this.mGartelixShareProduct.Text = this.mGartelixShare;
				brand.SetImage( this.mGartelixShareProduct,	Branding.ImageType.RightBarGartelixShare );
			}
			else
			{
				this.mGartelixShareProduct.Visible = false;
			}
		}

		/// <summary>
		/// Clears the explorer-bar button images and the cached pause/resume images when branding
		/// turns menu icons off. Main-menu items are handled separately through the showMenuIcons
		/// argument passed to SetMainMenuBar.
		/// </summary>
		private void RemoveMenuIcons()
		{
			this.mResumeAllSyncsImage = this.mPauseAllSyncsImage =
				this.mGartelixShareProduct.Image =
				this.mAutoBackupProduct.Image =
				this.mViewDeletedFilesButtonItem.Image =
				this.mRemoveBackupButtonItem.Image =
				this.mPauseSyncJobsButtonItem.Image =
				this.mSyncNowButtonItem.Image =
				this.mCreateSyncButtonItem.Image =
				null;

		}


		/// <summary>
		/// Public hook that enables or disables Remove for the job named panelName; it takes effect
		/// only when that job is the one currently selected.
		/// </summary>
		public void EnableRemove( bool enable, String panelName )
		{
			JobItemPanel panel = (JobItemPanel) this.mMainJobListPanel.GetSelectedPanel();	
			// The job name is compared case-insensitively; nothing changes while no panel is selected.
			if( panel != null && String.Compare( panel.JobInfo.Name, panelName, true ) == 0 )
			{
				this.mRemoveBackupButtonItem.Enabled = enable;
			}
		}

		/// <summary>
		/// Adds one job panel, selects it and turns on count updates for it. Because every added
		/// panel is selected, the last job listed is the selected one after LoadJobs. Exceptions
		/// are logged and swallowed, so one failing panel does not stop the rest of the load.
		/// </summary>
		private void AddPanel( JobItemPanel p )
		{
			try
			{
				this.mMainJobListPanel.AddPanel( p );
				this.mMainJobListPanel.SelectPanel( p );
				p.MessageSinkController.SetUpdateCounts( true );
			}
			catch( Exception e1 )
			{
				DBG.ERROR( "AddPanel: " + e1.ToString() );
			}
		}

		/// <summary>
		/// Must run on the UI thread, which Facade_OnJobDeleted ensures. It removes the first panel
		/// whose message sink ID equals the job ID. A panel whose controller throws
		/// ObjectDisposedException during the check is removed as well, and the scan continues.
		/// </summary>
		private void RemovePanel( Guid controllerId )
		{
			System.Diagnostics.Trace.Assert( this.InvokeRequired == false, "Called on non-UI thread" );

			lock( this.mMainJobListPanel )
			{
				foreach( JobItemPanel p in this.mMainJobListPanel.Controls )
				{
					try
					{
                        if( p.MessageSinkController.GetMessageSinkId() == controllerId )
						{
							this.mMainJobListPanel.RemovePanel( p );
							break;
						}
					}
					catch( ObjectDisposedException )
					{
						this.mMainJobListPanel.RemovePanel( p );
					}
				}
			}
		}

		#region FormEvents
		/// <summary>
		/// Order matters here. The pause/resume texts and images must be loaded before InitGartelix
		/// starts mUpdateTimer, because UpdateStatus assigns them to the pause button. Focus and
		/// lastProviderInstanceSelected are set after the jobs load, so they refer to the panel
		/// that AddPanel selected last.
		/// </summary>
		private void MainForm2_Load( object sender, System.EventArgs e )
		{
			this.mPauseAllSyncsText = this.resourcesFormStrings.GetString( "PauseSync.Text" );
			this.mResumeAllSyncsText = this.resourcesFormStrings.GetString( "ResumeSync.Text" );
			this.mPauseAllSyncsImage = (Bitmap) this.resourcesFormStrings.GetObject( "PauseSync.Image" );
			this.mResumeAllSyncsImage = (Bitmap) this.resourcesFormStrings.GetObject( "ResumeSync.Image" );
			this.mMainJobListPanel.BorderStyle = BorderStyle.Fixed3D;
			this.mMainJobListPanel.SelectColor = Color.Black;

			this.LoadLocalizedDotNetBarResources(); 
			this.SetCustomColors();

			this.InitGartelix();

			mMainJobListPanel.Focus();

			this.lastProviderInstanceSelected = (JobItemPanel)this.mMainJobListPanel.GetSelectedPanel();

			// Turns on count updates for every message sink the engine reports;
			// MainForm2_FormClosed turns them off again.
			this.DoUpdateCounts( true );
		}

		/// <summary>
		/// Runs for every close, including the Close menu item, which has already shown its own
		/// balloon.
		/// </summary>
		private void MainForm22_Closed(Object sender, System.EventArgs e)
		{
			this.mShell.ShowCloseWindowMessage();
		}

		/// <summary>
		/// A brand select color switches both list colors to the brand's pair; with Color.Empty the
		/// list falls back to white with black selection, whatever background color was read.
		/// </summary>
		private void SetDetailPanelSelection()
		{
			if( this.mDestinationPanelSelectColor != Color.Empty )
			{
				this.mMainJobListPanel.BackColor = this.mDestinationListBoxBackColor;
				this.mMainJobListPanel.SelectColor = this.mDestinationPanelSelectColor;
			}
			else
			{
				this.mMainJobListPanel.BackColor = Color.White;
				this.mMainJobListPanel.SelectColor = Color.Black;
			}
		}

		/// <summary>
		/// Looks up each item by the GlobalName set in InitializeComponent through the DotNetBar
		/// manager and casts it to ButtonItem. The texts come from resourcesFormStrings, so they
		/// follow the UI culture set in the constructor.
		/// </summary>
		private void LoadLocalizedDotNetBarResources()
		{
			// Actions menu
			DevComponents.DotNetBar.ButtonItem actionsMenuItem = (DevComponents.DotNetBar.ButtonItem)this.mDotNetBarManager.GetItem( "mActionsMenu" );
			actionsMenuItem.Text = this.resourcesFormStrings.GetString( "Actions.Text" );

			DevComponents.DotNetBar.ButtonItem actionsVerifyBackupsMenuItem = (DevComponents.DotNetBar.ButtonItem)this.mDotNetBarManager.GetItem( "mVerifyBackupsMenuItem" );
			actionsVerifyBackupsMenuItem.Text = this.resourcesFormStrings.GetString( "VerifyBackups.Text" );

			DevComponents.DotNetBar.ButtonItem actionsCloseMenuItem = (DevComponents.DotNetBar.ButtonItem)this.mDotNetBarManager.GetItem( "mCloseMenuItem" );
			actionsCloseMenuItem.Text = this.resourcesFormStrings.GetString( "Close.Text" );

			// Settings menu
			DevComponents.DotNetBar.ButtonItem settingsMenuItem = (DevComponents.DotNetBar.ButtonItem)this.mDotNetBarManager.GetItem( "mSettingsMenu" );
			settingsMenuItem.Text = this.resourcesFormStrings.GetString( "Settings.Text" );

			DevComponents.DotNetBar.ButtonItem settingsShowAlertsMenuItem = (DevComponents.DotNetBar.ButtonItem)this.mDotNetBarManager.GetItem( "mShowAlertsMenuItem" );
			settingsShowAlertsMenuItem.Text = this.resourcesFormStrings.GetString( "ShowAlertsSet.Text" );

			// Help menu
			DevComponents.DotNetBar.ButtonItem helpMenuItem = (DevComponents.DotNetBar.ButtonItem)this.mDotNetBarManager.GetItem( "mHelpMenu" );
			helpMenuItem.Text = this.resourcesFormStrings.GetString( "Help.Text" );

			DevComponents.DotNetBar.ButtonItem helpRegisterMenuItem = (DevComponents.DotNetBar.ButtonItem)this.mDotNetBarManager.GetItem( "mRegisterMenuItem" );
			helpRegisterMenuItem.Text = this.resourcesFormStrings.GetString( "Register.Text" );

			DevComponents.DotNetBar.ButtonItem helpPurchaseMenuItem = (DevComponents.DotNetBar.ButtonItem)this.mDotNetBarManager.GetItem( "mPurchaseMenuItem" );
			helpPurchaseMenuItem.Text = this.resourcesFormStrings.GetString( "Purchase.Text" );

			DevComponents.DotNetBar.ButtonItem helpSendFeedbackMenuItem = (DevComponents.DotNetBar.ButtonItem)this.mDotNetBarManager.GetItem( "mSendFeedbackMenuItem" );
			helpSendFeedbackMenuItem.Text = this.resourcesFormStrings.GetString( "SendFeedback.Text" );

			DevComponents.DotNetBar.ButtonItem helpCheckUpdatesMenuItem = (DevComponents.DotNetBar.ButtonItem)this.mDotNetBarManager.GetItem( "mCheckUpdatesMenuItem" );
			helpCheckUpdatesMenuItem.Text = this.resourcesFormStrings.GetString( "CheckUpdates.Text" );

			DevComponents.DotNetBar.ButtonItem helpHelpMenuItem = (DevComponents.DotNetBar.ButtonItem)this.mDotNetBarManager.GetItem( "mViewHelpMenuItem" );
			helpHelpMenuItem.Text = this.resourcesFormStrings.GetString( "ViewHelp.Text" );

			DevComponents.DotNetBar.ButtonItem helpAboutMenuItem = (DevComponents.DotNetBar.ButtonItem)this.mDotNetBarManager.GetItem( "mAboutMenuItem" );
			helpAboutMenuItem.Text = this.resourcesFormStrings.GetString( "About.Text" );

			// About item image
			Image image = Branding.Instance.GetImage( Branding.ImageType.RightBarAutoBackup );
			// The About entry takes the branded image only when branding supplies one; otherwise
			// the designer image stays.
			if( image != null )
			{
				helpAboutMenuItem.Image = image;
			}
		}

		/// <summary>
		/// Defines custom colors used by DotNetBar.
		/// </summary>
		private void SetCustomColors()
		{
			// Builds a fully transparent button color table named CustomColors, with one text
			// color shared by the default, hover and pressed states, so the trial button shows
			// only its text and image. The table is registered only when the global renderer is an
			// Office2007Renderer and no table of that name exists yet. The second call from Load
			// therefore does not replace the first registration, and a later text color does not
			// either.
			DevComponents.DotNetBar.Rendering.Office2007ButtonItemColorTable colorTable = new DevComponents.DotNetBar.Rendering.Office2007ButtonItemColorTable();
			colorTable.Name = "CustomColors";

			colorTable.Default = new DevComponents.DotNetBar.Rendering.Office2007ButtonItemStateColorTable();
			colorTable.Default.OuterBorder.Start = Color.Transparent;
			colorTable.Default.OuterBorder.End = Color.Transparent;
			colorTable.Default.TopBackground.Start = Color.Transparent;
			colorTable.Default.TopBackground.End = Color.Transparent;
			colorTable.Default.BottomBackground.Start = Color.Transparent;
			colorTable.Default.BottomBackground.End = Color.Transparent;
			colorTable.Default.BottomBackgroundHighlight.Start = Color.Transparent;
			colorTable.Default.BottomBackgroundHighlight.End = Color.Transparent;

			if( this.mFreeTrialExpiredButtonTextColor != Color.Empty )
			{
				colorTable.Default.Text = this.mFreeTrialExpiredButtonTextColor;
			}
			else
			{
				colorTable.Default.Text = Color.Black;
			}

			colorTable.MouseOver = new DevComponents.DotNetBar.Rendering.Office2007ButtonItemStateColorTable();
			colorTable.MouseOver.OuterBorder.Start = Color.Transparent;
			colorTable.MouseOver.OuterBorder.End = Color.Transparent;
			colorTable.MouseOver.TopBackground.Start = Color.Transparent;
			colorTable.MouseOver.TopBackground.End = Color.Transparent;
			colorTable.MouseOver.BottomBackground.Start = Color.Transparent;
			colorTable.MouseOver.BottomBackground.End = Color.Transparent;
			colorTable.MouseOver.BottomBackgroundHighlight.Start = Color.Transparent;
			colorTable.MouseOver.BottomBackgroundHighlight.End = Color.Transparent;

			if( this.mFreeTrialExpiredButtonTextColor != Color.Empty )
			{
				colorTable.MouseOver.Text = this.mFreeTrialExpiredButtonTextColor;
			}
			else
			{
				colorTable.MouseOver.Text = Color.Black;
			}

			colorTable.Pressed = new DevComponents.DotNetBar.Rendering.Office2007ButtonItemStateColorTable();
			colorTable.Pressed.OuterBorder.Start = Color.Transparent;
			colorTable.Pressed.OuterBorder.End = Color.Transparent;
			colorTable.Pressed.TopBackground.Start = Color.Transparent;
			colorTable.Pressed.TopBackground.End = Color.Transparent;
			colorTable.Pressed.BottomBackground.Start = Color.Transparent;
			colorTable.Pressed.BottomBackground.End = Color.Transparent;
			colorTable.Pressed.BottomBackgroundHighlight.Start = Color.Transparent;
			colorTable.Pressed.BottomBackgroundHighlight.End = Color.Transparent;

			if( this.mFreeTrialExpiredButtonTextColor != Color.Empty )
			{
				colorTable.Pressed.Text = this.mFreeTrialExpiredButtonTextColor;
			}
			else
			{
				colorTable.Pressed.Text = Color.Black;
			}

			if( DevComponents.DotNetBar.Rendering.GlobalManager.Renderer is DevComponents.DotNetBar.Rendering.Office2007Renderer )
			{
				DevComponents.DotNetBar.Rendering.Office2007Renderer renderer = DevComponents.DotNetBar.Rendering.GlobalManager.Renderer as DevComponents.DotNetBar.Rendering.Office2007Renderer;
				if( !renderer.ColorTable.ButtonItemColors.Contains( colorTable.Name ) )
				{
					renderer.ColorTable.ButtonItemColors.Add( colorTable );
				}
			}
		}

		#endregion

		/// <summary>
		/// Connects the form to the engine in this order: facade job events; provider and job
		/// loading; an initial verification request while the shell's RunInitVerify is false;
		/// registration and alert state; the deferred evaluation check; and finally the
		/// once-a-second status timer.
		/// </summary>
		private void InitGartelix()
		{
			this.mJobAddedDelegate = new JobsChangedHandler(
				this.Facade_OnJobAdded );

			this.mJobDeletedDelegate = new JobsChangedHandler(
				this.Facade_OnJobDeleted );

			AutoSyncShell.Instance.Facade.OnJobAdded += this.mJobAddedDelegate;
			AutoSyncShell.Instance.Facade.OnJobDeleted += this.mJobDeletedDelegate;

			//
			// Load Data
			//
			this.LoadProviderConfigInfo2();
			this.LoadJobs();

			if( this.mShell.RunInitVerify == false )
			{
				this.mShell.DoVerifyInit();
			}

			this.RefreshRegistrationStatus();
			this.InitializeDesktopAlerts();

			this.DoCheckOEM();

			this.mUpdateTimer.Start();
		}

		/// <summary>
		/// Queues CheckOEM on the thread pool, and CheckOEM posts ShowEvalForm back with
		/// BeginInvoke. The evaluation check therefore runs later from the UI thread's message loop
		/// rather than inside InitGartelix.
		/// </summary>
		private void DoCheckOEM()
		{
			ThreadPool.QueueUserWorkItem( new WaitCallback( this.CheckOEM ) );
		}

		public void CheckOEM( Object state )
		{
			this.BeginInvoke( new MethodInvoker( ShowEvalForm ) );
		}

		/// <summary>
		/// Shows the evaluation form only for an unregistered copy whose ForceRegister setting
		/// equals Boolean.TrueString exactly. The comparison is ordinal, so "True" forces the form,
		/// while "true" or a missing setting (default FalseString) does not. Builds whose
		/// GetBuildType returns "sgm" never show it.
		/// </summary>
		private void ShowEvalForm()
		{
			bool bRegistered = this.mShell.IsRegistered();
			if( bRegistered == false )
			{
				bool bForceRegister = ConfigManager.Instance.GetSettingStr( 
					ConfigManager.ConfigFile.Backup, 
					"Behavior", 
					"ForceRegister", 
					Boolean.FalseString ) == Boolean.TrueString;

				if( bForceRegister && VersionInfo.GetBuildType() != "sgm" )
				{
					this.mShell.ShowEvalForm();
				}
			}
		}

		#region Jobs

		/// <summary>
		/// Copies the facade's sync-job enumeration into an ArrayList before adding panels. A
		/// failure in the enumeration is logged and leaves the list without panels; failures for
		/// single jobs are handled inside AddJob and AddPanel.
		/// </summary>
		private void LoadJobs()
		{
			try
			{
				System.Collections.ArrayList jobs = new System.Collections.ArrayList(
					AutoSyncShell.Instance.Facade.EnumJobs( ProviderType.Synchronize ) );

				foreach( JobInfo job in jobs )
				{
					this.AddJob( job );
				}
			}
			catch( Exception e )
			{
				DBG.ERROR( e.ToString() );
			}
		}

		private void AddJob( JobInfo job )
		{
			try
			{
				JobItemPanel p = new JobItemPanel( this, job );
				AddPanel( p );
			}
			catch( Exception e1 )
			{
				DBG.ERROR( "AddJob: " + e1.ToString() );
			}
		}

		private void RemoveJob( JobInfo job )
		{
			try
			{
				// RemovePanel matches this job ID against each panel's message sink ID.
				RemovePanel( job.Id );
			}
			catch( Exception e1 )
			{
				DBG.ERROR( "AddJob: " + e1.ToString() );
			}
		}

		/// <summary>
		/// Invoke runs AddJob on the UI thread and blocks the thread that raised the facade event
		/// until AddJob finishes.
		/// </summary>
		private void Facade_OnJobAdded( object sender, JobsChangedEventArgs args )
		{
			this.Invoke( new MainForm2.JobChangeInvoker( AddJob ), new object[] { args.Job } );
		}

		private void Facade_OnJobDeleted( object sender, JobsChangedEventArgs args )
		{
			this.Invoke( new MainForm2.JobChangeInvoker( RemoveJob ), new object[] { args.Job } );
		}

		#endregion

		/// <summary>
		/// Reads every provider registered under the Sync section. Column 1 of each row holds the
		/// provider GUID string; column 0 appears only in the error log. Providers without a name
		/// are skipped. Those whose Type is exactly "Sync" (case-sensitive compare) are stored in
		/// mConfigInfo.ProvidersHash under their name, with an icon only when their assembly passes
		/// IsAssemblyTrusted.
		/// </summary>
		private void LoadProviderConfigInfo2()
		{
			this.mFacade.LoadRegisteredProviders();
			String[,] providerGuids = this.mFacade.RegisteredProviders.GetSettingAll( "Sync" );

			for( int i = 0; i < providerGuids.GetLength( 0 ); i++ )
			{
				// A malformed GUID string makes new Guid throw; nothing here catches it, so the
				// exception leaves InitGartelix before LoadJobs runs.
				RegisteredProvider rp = RegisteredProvider.GetRegisteredProvider( new Guid( providerGuids[ i, 1 ] ) );
				ProviderConfigInfo2 info = new ProviderConfigInfo2( rp );
				
				if( rp.Name == string.Empty || rp.Name == null )
				{
					DBG.ERROR( "Unable to get provider name for " + providerGuids[ i, 0 ] );
				}
				else if( rp.Type != null && string.Compare( rp.Type, "Sync" ) == 0 )
				{
					// Load the provider icon
					String providerPath = ConfigManager.Instance.PathToConfig( "providers" );
					String assemblyFile = this.mFacade.RegisteredProviders.GetSettingStr( providerGuids[ i, 1 ], "Assembly", null );
					String assemblyPath = Path.Combine( providerPath, assemblyFile );
					Assembly assembly = Assembly.LoadFrom( assemblyPath );
					if( RegisteredProvider.IsAssemblyTrusted( assembly ) == true )
					{
						String resourceName = "Gartelix.Server.Providers.icons.bmp";
						using( Stream imageStream = assembly.GetManifestResourceStream( resourceName ) )
						{
							Bitmap image = new Bitmap( imageStream );
							// The pixel at (1, 1) is taken as the background color, and every
							// pixel of that color becomes transparent; for example, if that pixel
							// is magenta, all magenta areas of the icon disappear.
							Color bgColor = image.GetPixel( 1, 1 );
							image.MakeTransparent( bgColor );
							info.Image = image;
						}
					}
					else
					{
						DBG.WARNING( "Skipped untrusted provider: " + assemblyPath );
					}
					// Add it to our own internal list of known providers
					mConfigInfo.ProvidersHash[ info.Name ] = info;
				}
			}
		}

		#region Menu
		private void mCreateSyncJobButtonItem_Click( object sender, System.EventArgs e )
		{
			DBG.INFO( "MainForm2::mCreateSyncJobButtonItem_Click() - Create Sync Plan option selected" );

			if( mDelegateLaunchWizard != null )
			{
				// BeginInvoke posts the wizard delegate so it runs after this click handler
				// returns, not inside the DotNetBar click dispatch.
				this.BeginInvoke( this.mDelegateLaunchWizard );
			}
			else
			{
				DBG.ERROR( "mDelegateLaunchWizard is invalid" );
			}
			mMainJobListPanel.Focus();
		}

		private void mPauseSyncJobsButtonItem_Click( object sender, System.EventArgs e )
		{
			DBG.INFO( "MainForm2::mPauseSyncJobsButtonItem_Click() - Pause/Resume option selected" );
			this.DoPauseOrResumeSyncJobs();
			mMainJobListPanel.Focus();
		}

		/// <summary>
		/// The shell does the toggling; the button's text and image change only on the next
		/// UpdateStatus tick, up to a second later.
		/// </summary>
		private void DoPauseOrResumeSyncJobs()
		{
			this.mShell.DoSuspendOrResumeSyncJobs();
			mMainJobListPanel.Focus();
		}

		/// <summary>
		/// Every selection change re-evaluates the action group and returns keyboard focus to the
		/// list.
		/// </summary>
		private void mMainJobListPanel_SelectionChanged( Object sender, System.EventArgs args )
		{
			this.UpdateProviderInstanceDetails();
			this.mMainJobListPanel.Focus();
		}

		/// <summary>
		/// Applies the flag to every message sink controller the engine reports, not only to those
		/// that have panels.
		/// </summary>
		private void DoUpdateCounts( bool bUpdate )
		{
			IMessageSinkController[] controllers = AutoSyncShell.Instance.Facade.GetEngineController().EnumMessageSinkControllers();
			foreach( IMessageSinkController msink in controllers )
			{
				msink.SetUpdateCounts( bUpdate );
			}
		}
			
		/// <summary>
		/// Keeps the per-job action group in step with the list selection. The group is laid out
		/// and retitled only when the selection moves to a different panel. Panel colors are
		/// updated on every call, and the group is hidden when nothing is selected. RecalcLayout
		/// runs in all cases so the explorer bar reflects any visibility change.
		/// </summary>
		private void UpdateProviderInstanceDetails()
		{
			JobItemPanel destinationActivityPanel = (JobItemPanel) this.mMainJobListPanel.GetSelectedPanel();
			if( destinationActivityPanel != null )
			{
				// Panels whose provider type is "Galvilix.RecentFiles" never show the per-job
				// action group.
				bool providerInstancePanel = ( destinationActivityPanel.MessageSinkController.GetProviderType() != "Galvilix.RecentFiles" ) ? true : false;
				if( destinationActivityPanel != this.mSelectedDestinationActivityPanel )
				{
					this.mSelectedDestinationActivityPanel = destinationActivityPanel;
					if( providerInstancePanel == true )
					{
						// Force a resize so the correct amount of space is allocated
						this.mProviderInstanceGroup.Visible = true;

						// Forcing a layout update
						this.mProviderInstanceGroup.Expanded = !this.mProviderInstanceGroup.Expanded;
						this.mProviderInstanceGroup.Text = destinationActivityPanel.JobInfo.Name;

						// Forcing a layout update
						this.mProviderInstanceGroup.Expanded = !this.mProviderInstanceGroup.Expanded; 
					}
					else
					{
						this.mProviderInstanceGroup.Visible = false;
					}

					this.UpdateQPBox();
				}

				// The selected panel is painted black on every call; the previously selected one
				// is turned white below.
				destinationActivityPanel.Color = Color.Black;

				// Issues with LastActivated not being updating correctly, this is a work around
				if( this.lastProviderInstanceSelected != null && this.lastProviderInstanceSelected != destinationActivityPanel )
				{
					this.lastProviderInstanceSelected.Color = Color.White;
				}

				this.lastProviderInstanceSelected = destinationActivityPanel;
			}
			else
			{
				this.mSelectedDestinationActivityPanel = null;
				this.mProviderInstanceGroup.Visible = false;
			}

			this.explorerBar2.RecalcLayout();
		}

		private void UpdateQPBox()
		{
			try
			{
				JobItemPanel selectedPanel = this.mSelectedDestinationActivityPanel;
			}
			catch( Exception e )
			{
				DBG.ERROR( e.ToString() );
			}
		}

		private void mRemoveSyncButtonItem_Click( object sender, System.EventArgs e )
		{
			DBG.INFO( "MainForm2::mRemoeSyncButtonItem_Click() - Remove Sync Plan option selected" );
			if( this.mSelectedDestinationActivityPanel != null )
			{
				// The selected job's name is formatted into RemoveConfirmMsg.Text; nothing happens
				// without a selection or when the user answers No.
				String message = String.Format( this.resourcesFormStrings.GetString( "RemoveConfirmMsg.Text" ), this.mSelectedDestinationActivityPanel.JobInfo.Name );
				String caption = this.resourcesFormStrings.GetString( "RemoveConfirmCaption.Text" );
				DialogResult result = System.Windows.Forms.MessageBox.Show( this, message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning );
				if( result == DialogResult.Yes )
				{
					this.DoRemoveProviderInstance();
				}
			}

			mMainJobListPanel.Focus();
		}

		/// <summary>
		/// Removes the job through the facade only; the list panel disappears when the facade's
		/// OnJobDeleted event reaches Facade_OnJobDeleted. The following
		/// UpdateProviderInstanceDetails call sees whatever panel is selected at that point.
		/// </summary>
		private void DoRemoveProviderInstance()
		{
			JobInfo jobInfo = this.mSelectedDestinationActivityPanel.JobInfo;
			AutoSyncShell.Instance.Facade.RemoveJob( jobInfo.Id );
			this.UpdateProviderInstanceDetails();
		}

		private void mSyncNowButtonItem_Click( object sender, System.EventArgs e )
		{
			DBG.INFO( "MainForm2::mSyncNowButtonItem_Click() - Sync Now option selected" );
			this.DoSyncNow();
			mMainJobListPanel.Focus();
		}

		/// <summary>
		/// Requires a selected panel. That holds whenever the button can be clicked, because
		/// mProviderInstanceGroup is hidden while the selection is null. The job's watcher is
		/// enabled before the facade is asked to verify the job.
		/// </summary>
		private void DoSyncNow()
		{
			JobInfo jobInfo = this.mSelectedDestinationActivityPanel.JobInfo;
			AutoSyncShell.Instance.Facade.EnableWatcher( jobInfo.Id, true );
			AutoSyncShell.Instance.Facade.VerifyJob( jobInfo.Id, false );
		}
		#endregion

		#region Update

		/// <summary>
		/// Polled by mUpdateTimer once a second. It masks the engine status with Stable_Mask and
		/// maps the result to the pause button. Ready, NotReady and NotStable offer pause. Paused
		/// offers resume and sets bSyncsPaused. SystemSuspended shows resume but disables the
		/// button. SystemStarting and any unlisted value leave the button untouched. After disposal
		/// the method throws ObjectDisposedException.
		/// </summary>
		public void UpdateStatus()
		{                                                                                                                                                                   
			if( this.IsDisposed == true )
			{
				throw new System.ObjectDisposedException( "Object Disposed" );
			}
			StatusCode status = AutoSyncShell.Instance.Facade.GetEngineStatus();
			switch( status & StatusCode.Stable_Mask )
			{
				// Engine is suspended
				case StatusCode.SystemSuspended:
				{
					this.bSyncsPaused = false;
					this.mPauseSyncJobsButtonItem.Enabled = false;
					this.mPauseSyncJobsButtonItem.Text = this.mResumeAllSyncsText;
					this.mPauseSyncJobsButtonItem.Image = this.mResumeAllSyncsImage;
					break;
				}
				// Engine is in the ready state
				case StatusCode.Ready:
				{
					this.bSyncsPaused = false;
					this.mPauseSyncJobsButtonItem.Enabled = true;
					this.mPauseSyncJobsButtonItem.Text = this.mPauseAllSyncsText;
					this.mPauseSyncJobsButtonItem.Image = this.mPauseAllSyncsImage;
					break;
				}
				// Engine is paused
				case StatusCode.Paused:
				{
					this.bSyncsPaused = true;
					this.mPauseSyncJobsButtonItem.Enabled = true;
					this.mPauseSyncJobsButtonItem.Text = this.mResumeAllSyncsText;
					this.mPauseSyncJobsButtonItem.Image = this.mResumeAllSyncsImage;
					break;
				}
				// Engine is not in the ready state but has not been suspended or paused
				case StatusCode.NotReady:
				{
					this.bSyncsPaused = false;
					this.mPauseSyncJobsButtonItem.Enabled = true;
					this.mPauseSyncJobsButtonItem.Text = this.mPauseAllSyncsText;
					this.mPauseSyncJobsButtonItem.Image = this.mPauseAllSyncsImage;
					break;
				}
				// Engine is performing some operation
				case StatusCode.NotStable:
				{
					this.bSyncsPaused = false;
					this.mPauseSyncJobsButtonItem.Enabled = true;
					this.mPauseSyncJobsButtonItem.Text = this.mPauseAllSyncsText;
					this.mPauseSyncJobsButtonItem.Image = this.mPauseAllSyncsImage;
					break;
				}	
				// Engine was initialized
				case StatusCode.SystemStarting:				
				{
					// Don't change controls in this state
					break;
				}
			}

			((System.ComponentModel.ISupportInitialize)(this.explorerBar1)).EndInit();
			this.explorerBar1.Refresh();
		}

		// Displays or hides the Free Trial Expired button
		private void DisplayRegistrationControls( bool display )
		{
			// Showing the trial panel shrinks the job list by the panel's height only on the
			// change from hidden to visible, so repeated calls with true shrink it once; for
			// example, a list height of 300 with a panel height of 40 gives 260. The Register and
			// Purchase menu items follow the same flag.
			if( display == false )
			{
				this.mFreeTrialExpiredPanel.Hide();
			}
			else
			{
				if( this.mFreeTrialExpiredPanel.Visible == false )
				{
					// Resize mMainJobListPanel before showing the panel
					this.mMainJobListPanel.Height -= this.mFreeTrialExpiredPanel.Height;
				}
				this.mFreeTrialExpiredPanel.Show();
			}

			DevComponents.DotNetBar.BaseItem registerItem = this.mDotNetBarManager.GetItem( "mRegisterMenuItem" );
			DevComponents.DotNetBar.BaseItem purchaseItem = this.mDotNetBarManager.GetItem( "mPurchaseMenuItem" );
			registerItem.Visible = display;
			purchaseItem.Visible = display;
		}

		/// <summary>
		/// Registered copies hide the trial controls. Otherwise the button shows either the expired
		/// message with the product name or the whole days left from TimeBomb.RemainingTime().Days;
		/// 1 uses Day.Text, while 0 or 14 use Days.Text.
		/// </summary>
		public void RefreshRegistrationStatus()
		{
			if( this.mShell.IsRegistered() == true )
			{
				this.DisplayRegistrationControls( false );
				DBG.INFO( "MainForm2::RefreshRegistrationStatus() - Software is registered, removed Purchase option" );
			}
			else
			{
				if( TimeBomb.Expired() == true )
				{
					this.mFreeTrialExpiredButton.Text = string.Format( this.resourcesFormStrings.GetString( "FreeTrialExpired.Text" ), this.mProductName );
				}
				else
				{
					int days = TimeBomb.RemainingTime().Days;
					string remainingDays = this.resourcesFormStrings.GetString( "Days.Text" );

					if( days == 1 )
					{
						remainingDays = this.resourcesFormStrings.GetString( "Day.Text" );
					}
					this.mFreeTrialExpiredButton.Text = string.Format( this.resourcesFormStrings.GetString( "FreeTrialRemaining.Text" ), days, remainingDays );
				}
				this.DisplayRegistrationControls( true );
				DBG.INFO( "MainForm2::RefreshRegistrationStatus() - Software is not registered, showing Purchase option" );
			}
		}
		#endregion

		#region Events

		private void mUpdateTimer_Tick(object sender, System.EventArgs e)
		{
			this.UpdateStatus();
		}

		/// <summary>
		/// Widens the slide-out area of a top or bottom auto-hide bar to span barBottomDockSite
		/// horizontally; bars on the sides keep the rectangle the manager supplied.
		/// </summary>
		private void mDotNetBarManager_AutoHideDisplay( object sender, DevComponents.DotNetBar.AutoHideDisplayEventArgs e )
		{
			if( sender is DevComponents.DotNetBar.Bar )
			{
				DevComponents.DotNetBar.Bar autoHideBar = (DevComponents.DotNetBar.Bar) sender;
				if( autoHideBar.AutoHideSide == DevComponents.DotNetBar.eDockSide.Bottom ||
					autoHideBar.AutoHideSide == DevComponents.DotNetBar.eDockSide.Top )
				{
					e.DisplayRectangle.X = this.barBottomDockSite.Left;
					e.DisplayRectangle.Width = this.barBottomDockSite.Width;
				}
			}
		}

		/// <summary>
		/// Cancels the close and hides the bar instead, so the Bar object stays with the manager
		/// and can be shown again.
		/// </summary>
		private void mDotNetBarManager_BarClosing(object sender, DevComponents.DotNetBar.BarClosingEventArgs e)
		{
			DevComponents.DotNetBar.Bar bar = (DevComponents.DotNetBar.Bar) sender;
			e.Cancel = true;
			bar.Hide();
		}

		private void mDotNetBarManager_ContainerLoadControl( object sender, System.EventArgs e )
		{
		}

		/// <summary>
		/// Dispatches main-menu clicks on the item Name set in InitializeComponent; names that are
		/// not listed, such as the top-level menus, fall through and do nothing.
		/// </summary>
		private void mDotNetBarManager_ItemClick( object sender, System.EventArgs e )
		{
			DevComponents.DotNetBar.BaseItem item = sender as DevComponents.DotNetBar.BaseItem;
			switch( item.Name )
			{
				case "mVerifyBackupsMenuItem":
				{
					DBG.INFO( "MainForm2::mDotNetBarManager_ItemClick() - Verify All Sync Plans option selected" );
					this.mShell.DoVerifySyncJobs();
					break;
				}
				case "mCloseMenuItem":
				{
					DBG.INFO( "MainForm2::mDotNetBarManager_ItemClick() - Close option selected" );
					string message = String.Format( this.resourcesFormStrings.GetString( "CloseWindowMessage.Text" ), this.mProductName );
					string caption = String.Format( this.resourcesFormStrings.GetString( "CloseWindowCaption.Text" ), this.mProductName );
					// The balloon is shown before Close; Close then raises Closed, which also
					// calls ShowCloseWindowMessage on the shell.
					this.mShell.NotifyIcon.ShowBalloon( caption, message, NotifyIconEx.NotifyInfoFlags.Info, 10000, Guid.Empty );
					this.Close();
					break;
				}
				case "mShowAlertsMenuItem":
				{
					DBG.INFO( "MainForm2::mDotNetBarManager_ItemClick() - Show Alerts option selected" );
					this.mShell.DoShowAlerts();
					break;
				}
				case "mRegisterMenuItem":
				{
					DBG.INFO( "MainForm2::mDotNetBarManager_ItemClick() - Register option selected" );
					this.mShell.DoRegister();
					break;
				}
				case "mPurchaseMenuItem":
				{
					DBG.INFO( "MainForm2::mDotNetBarManager_ItemClick() - Purchase option selected" );
					this.mShell.DoPurchase();
					break;
				}
				case "mSendFeedbackMenuItem":
				{
					DBG.INFO( "MainForm2::mDotNetBarManager_ItemClick() - Send Feedback option selected" );
					this.mShell.DoSendFeedback();
					break;
				}
				case "mCheckUpdatesMenuItem":
				{
					DBG.INFO( "MainForm2::mDotNetBarManager_ItemClick() - Check for Update option selected" );
					this.CheckUpdates();
					break;
				}
				case "mViewHelpMenuItem":
				{
					DBG.INFO( "MainForm2::mDotNetBarManager_ItemClick() - View Help option selected" );
					this.mShell.DoHelp();
					break;
				}
				case "mAboutMenuItem":
				{
					DBG.INFO( "MainForm2::mDotNetBarManager_ItemClick() - About option selected" );
					this.mShell.DoAbout();
					break;
				}
			}
		}

		/// <summary>
		/// HasUpdates has three outcomes here. UpdatesAvailable offers to open the update URL in a
		/// browser, NoNetworkConnection reports the connection failure, and any other code reports
		/// that no updates exist. Any exception, whether from the check or from launching the
		/// browser, ends in the same generic error box.
		/// </summary>
		private void CheckUpdates()
		{
			try
			{
				UpdateManager updateManager = new UpdateManager();

				DialogResult result;
				string message;
				string caption;
					
				CheckUpdateResultCode resultCode = updateManager.HasUpdates();
				if( resultCode == CheckUpdateResultCode.UpdatesAvailable )
				{
					message = String.Format( resourcesFormStrings.GetString( "NewVersionOfGartelix.Text" ), this.mProductName );
					caption = resourcesFormStrings.GetString( "UpdateAvailable.Text" );
				
					result = MessageBox.Show( this, message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question );
					if( result == DialogResult.Yes )
					{
						UpdateVersionItem updateVersion = updateManager.UpdateVersion;
						InternetBrowser.LaunchBrowser( updateVersion.URL );
					}
				}
				else if( resultCode == CheckUpdateResultCode.NoNetworkConnection )
				{
					message = resourcesFormStrings.GetString( "CannotConnectToGartelix.Text" );
					caption = resourcesFormStrings.GetString( "NoUpdates.Text" );
					result = MessageBox.Show( this, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information );
				}
				else
				{
					message = resourcesFormStrings.GetString( "NoUpdatesAvail.Text" );
					caption = resourcesFormStrings.GetString( "NoUpdates.Text" );
					result = MessageBox.Show( this, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information );
				}
			}
			catch
			{
				MessageBox.Show( this, resourcesFormStrings.GetString( "MessageBoxWebBrowserError.Text" ), resourcesFormStrings.GetString( "Error.Text" ), MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
		}
		#endregion


		/// <summary>
		/// Calls the Shell to initialize Desktop Alerts on this screen.
		/// </summary>
		private void InitializeDesktopAlerts()
		{
			this.mShell.SetMainMenuDesktopAlerts();
		}


		/// <summary>
		/// Changes only the check mark; clicking the item goes through mDotNetBarManager_ItemClick
		/// to the shell's DoShowAlerts.
		/// </summary>
		public void UpdateShowAlertsCheck( bool bChecked )
		{
			DevComponents.DotNetBar.ButtonItem item = (DevComponents.DotNetBar.ButtonItem)this.mDotNetBarManager.GetItem( "mShowAlertsMenuItem" );
			item.Checked = bChecked;
		}

		// Timebomb button
		private void mFreeTrialExpiredButton_Click( object sender, System.EventArgs e )
		{
			DBG.INFO( "MainForm2::mFreeTrialExpiredButton_Click() - BuyNow option selected" );
			mMainJobListPanel.Focus();
			this.mShell.DoPurchase();
		}

		// Launch AutoBackup

		private void mAutoBackupProduct_Click( object sender, System.EventArgs e )
		{
			DBG.INFO( "MainForm2::mAutoBackupProduct_Click() - AutoBackup option selected" );

			// Checks two HKLM keys, RegistryLocAB and RegistryLocABPro, and redirects to the
			// landing page when neither exists. When both exist, the Pro key's InstallDir is read
			// last and wins. A key that exists without InstallDir triggers a warning and a
			// redirect. The launcher is then started from installDir, and a failed start also
			// redirects.
			RegistryConfigInfo registryConfigInfo = RegistryConfigInfo.Instance;
			bool isProInstalled = true;
			bool isBasicInstalled = true;
			string keyLocBasic = FormStrings.RegistryLocAB;
			string keyLocPro = FormStrings.RegistryLocABPro;

			if( !registryConfigInfo.RegistryExists( Registry.LocalMachine, keyLocBasic ) )
			{
				isBasicInstalled = false;
			}

			if( !registryConfigInfo.RegistryExists( Registry.LocalMachine, keyLocPro ) )
			{
				isProInstalled = false;
			}

			if( !isProInstalled && !isBasicInstalled )
			{
				Landing.DoRedirectLanding( Landing.PageType.AutoBackup );
				return;
			}

			string installDir = null;
			if( isBasicInstalled )
			{
				installDir = (string) registryConfigInfo.GetValue( Registry.LocalMachine, keyLocBasic, "InstallDir", null );
				if( installDir == null )
				{
					DBG.ERROR( "MainForm2 - Error getting install path for AutoBackup - warn user and display AutoBackup web site" );
					MessageBox.Show( this, string.Format( this.resourcesFormStrings.GetString( "LaunchErrorMsg.Text" ), this.mAutoBackup ), string.Format( this.resourcesFormStrings.GetString( "LaunchErrorCaption.Text" ), this.mAutoBackup ), MessageBoxButtons.OK, MessageBoxIcon.Warning );
					Landing.DoRedirectLanding( Landing.PageType.AutoBackup );
					return;
				}
			}
			
			if( isProInstalled )
			{
				installDir = (string) registryConfigInfo.GetValue( Registry.LocalMachine, keyLocPro, "InstallDir", null );
				if( installDir == null )
				{
					DBG.ERROR( "MainForm2 - Error getting install path for AutoBackup - warn user and display AutoBackup web site" );
					MessageBox.Show( this, string.Format( this.resourcesFormStrings.GetString( "LaunchErrorMsg.Text" ), this.mAutoBackupPro ), string.Format( this.resourcesFormStrings.GetString( "LaunchErrorCaption.Text" ), this.mAutoBackupPro ), MessageBoxButtons.OK, MessageBoxIcon.Warning );
					Landing.DoRedirectLanding( Landing.PageType.AutoBackup );
					return;
				}
			}

			try
			{
				System.Diagnostics.Process.Start( Path.Combine( installDir, "GartelixLauncher.exe" ) );
			}
			catch( Exception exc )
			{
				DBG.ERROR( "MainForm2 - Error starting AutoBackup - " + installDir + " - " + exc.ToString() );
				MessageBox.Show( this, string.Format( this.resourcesFormStrings.GetString( "LaunchErrorMsg.Text" ), this.mAutoBackup ), string.Format( this.resourcesFormStrings.GetString( "LaunchErrorCaption.Text" ), this.mAutoBackup ), MessageBoxButtons.OK, MessageBoxIcon.Warning );
				Landing.DoRedirectLanding( Landing.PageType.AutoBackup );
			}
			mMainJobListPanel.Focus();
		}

		private void mGartelixShareProduct_Click( object sender, System.EventArgs e )
		{
			DBG.INFO( "MainForm2::mGartelixShareProduct_Click() - Gartelix Share button selected" );
			// The first argument forms the registry key and the log text; the last is the branded
			// name shown in error boxes.
			LaunchApp( "Gartelix Share", Landing.PageType.GartelixShare, this.mGartelixShare );
		}

		/// <summary>
		/// This method checks to see if an app is installed via the registry.
		/// 1. If it's installed it launches it and shows the registered app.
		/// 2. If it's not installed it then gets a landing page and launches it.
		/// </summary>
		private void LaunchApp( string appName, Landing.PageType pageType, string appBrandName )
		{
			string installDir;
			// For example, appName "Gartelix Share" gives Software\Gartelix\Gartelix
			// Share\CurrentVersion under HKLM.
			string rootKeyLoc = @"Software\Gartelix\" + appName + @"\CurrentVersion";
			RegistryConfigInfo registryConfigInfo = RegistryConfigInfo.Instance;

			// A missing key counts as not installed and goes straight to the landing page with no
			// message, while a key without InstallDir warns first. Both early returns skip the
			// focus reset at the end.
			if( !registryConfigInfo.RegistryExists( Registry.LocalMachine, rootKeyLoc ) )
			{
				DBG.INFO( string.Format( "MainForm2::LaunchApp() - Detected that {0} is not installed, redirect to {0} web site", appName ) );
				Landing.DoRedirectLanding( pageType );
				return;
			}
			else
			{
				installDir = (string) registryConfigInfo.GetValue( Registry.LocalMachine, rootKeyLoc, "InstallDir", null );
				if( installDir == null )
				{
					DBG.ERROR( string.Format( "### MainForm2::LaunchApp() - InstallDir not defined for {0} - warning user to have {0} installed properly", appName ) );
					MessageBox.Show( this, string.Format( this.resourcesFormStrings.GetString( "LaunchErrorMsg.Text" ), appBrandName ), string.Format( this.resourcesFormStrings.GetString( "LaunchErrorCaption.Text" ), appBrandName ), MessageBoxButtons.OK, MessageBoxIcon.Warning );
					Landing.DoRedirectLanding( pageType );
					return;
				}
			}

			try
			{
				DBG.INFO( string.Format( "MainForm2::LaunchApp() - {0} is installed, launching {0} Launcher", appName ) );
				// Installed companion apps are always started through GartelixLauncher.exe in
				// their InstallDir.
				System.Diagnostics.Process.Start( Path.Combine( installDir, "GartelixLauncher.exe" ) );
			}
			catch( Exception e )
			{
				DBG.ERROR( string.Format( "### MainForm2::LaunchApp() - Error starting {0} - {1} - {2}", appName, installDir, e.ToString() ) );
				MessageBox.Show( this, string.Format( this.resourcesFormStrings.GetString( "LaunchErrorMsg.Text" ), appBrandName ), string.Format( this.resourcesFormStrings.GetString( "LaunchErrorCaption.Text" ), appBrandName ), MessageBoxButtons.OK, MessageBoxIcon.Warning );
				Landing.DoRedirectLanding( pageType );
			}
			mMainJobListPanel.Focus();
		}

		/// <summary>
		/// Receive the Timer.Tick event message of this.mCloseReminderTimer.
		/// </summary>
		/// <param name="sender">The Timer component</param>
		/// <param name="e">Event message data</param>
		private void mCloseReminderTimer_Tick( object sender, System.EventArgs e )
		{
			// The timer is stopped, disposed and cleared before the shell call so the reminder
			// cannot fire again, even if SuggestCloseMainWindow takes time or shows UI.
			this.mCloseReminderTimer.Stop();
			this.mCloseReminderTimer.Dispose();
			this.mCloseReminderTimer = null;

			this.mShell.SuggestCloseMainWindow();
		}

		/// <summary>
		/// Reads the job's two folder paths from its processing rules. If both are on the same
		/// drive root (compared case-insensitively, so C:\Docs and c:\Backup share C:\), that
		/// drive's recycle folder opens in Explorer when it exists. Otherwise a popup lists both
		/// folders and the user picks one.
		/// </summary>
		private void mViewDeletedFilesButtonItem_Click( object sender, System.EventArgs e )
		{
			DBG.INFO( "MainForm2::mViewDeletedFielsButtonItem_Click() - View Deleted Files option selected" );
			if( this.mSelectedDestinationActivityPanel != null )
			{
				JobInfo jobInfo = this.mSelectedDestinationActivityPanel.JobInfo;
				Hashtable pathLabel = this.GetPathLabel( jobInfo.Id.ToString() );

				string rootPathLeft = Directory.GetDirectoryRoot( (string) pathLabel[ LeftEssentialPathId ] );
				string rootPathRight = Directory.GetDirectoryRoot( (string) pathLabel[ RightEssentialPathId ] );
				if( String.Compare( rootPathLeft, rootPathRight, true ) == 0 )
				{
					string sPath = this.GetRecycleBinPath( rootPathLeft );
					if( Directory.Exists( sPath ) == true )
					{
						Shell32.ShellExecuteA( 0, "explore", sPath, null, null, Shell32.SW_SHOWNORMAL );
					}
				}
				else
				{
					this.PopupBar( (string) pathLabel[ LeftEssentialPathId ], (string) pathLabel[ RightEssentialPathId ] );
				}
			}
			mMainJobListPanel.Focus();
		}

		/// <summary>
		/// Builds the per-drive recycle folder path. For example, "D:\" gives
		/// "D:\_Gartelix\RecycleBin".
		/// </summary>
		private string GetRecycleBinPath( string drive )
		{
			string sPath = Path.Combine( drive, "_Gartelix" );
			sPath = Path.Combine( sPath, "RecycleBin" );

			return sPath;
		}

		/// <summary>
		/// Clears the filtered-rule cache first so the filter reads the current rules. Only rows
		/// whose ID equals one of the two constants (ordinal compare) are kept, and a later row
		/// with the same ID overwrites the earlier entry. An absent ID leaves its key missing, so
		/// the Hashtable lookup returns null.
		/// </summary>
		private System.Collections.Hashtable GetPathLabel( string instanceID )
		{
			ProcessingRulesHelper.ClearFilteredRuleCache();
			ProcessingRules ds = ProcessingRulesHelper.FilterByProviderID( ProcessingRulesManager.Instance.Rules, instanceID, true );

			Hashtable hash = new Hashtable();
			foreach( ProcessingRules.ProcessingRuleRow rule in ds.ProcessingRule )
			{
				if( String.Compare( rule.ID, LeftEssentialPathId ) == 0 )
    			{
	    			hash[ LeftEssentialPathId ] = ProcessingRulesHelper.GetLiteralPathForRow( rule );
    			}
    			else if( String.Compare( rule.ID, RightEssentialPathId ) == 0 )
    			{
	    			hash[ RightEssentialPathId ] = ProcessingRulesHelper.GetLiteralPathForRow( rule );
    			}
    		}

    		return hash;
		}

		/// <summary>
		/// Rebuilds the menu and matches its style to the manager: Office2003 stays Office2003, and
		/// any other style, such as the designer's OfficeXP, becomes VS2005. The menu is registered
		/// with the manager and opened at the cursorPoint stored by the preceding MouseDown.
		/// </summary>
		private void PopupBar( string leftFolder, string rightFolder )
		{
			this.CreatePopupMenu( leftFolder, rightFolder );

			DevComponents.DotNetBar.eDotNetBarStyle popupBarStyle = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
			if( this.mDotNetBarManager.Style != DevComponents.DotNetBar.eDotNetBarStyle.Office2003 )
			{
				popupBarStyle = DevComponents.DotNetBar.eDotNetBarStyle.VS2005;
			}

			this.m_PopupFromCode.Style = popupBarStyle;

			this.mDotNetBarManager.RegisterPopup( m_PopupFromCode );
			this.m_PopupFromCode.PopupMenu( cursorPoint );
		}

		/// <summary>
		/// Adds one item per folder, named LeftFolder and RightFolder for the click handlers. An
		/// existing folder gets the icon for its detected drive type. A missing folder, when a job
		/// is selected, gets the drive type stored in the job's instance XML (0 when absent) and a
		/// not-available suffix after the path.
		/// </summary>
		private void CreatePopupMenu( string leftFolder, string rightFolder )
		{
			m_PopupFromCode = new DevComponents.DotNetBar.ButtonItem();
			
			DevComponents.DotNetBar.ButtonItem item = null;

			// Left Recycle Bin
			item = new DevComponents.DotNetBar.ButtonItem( "LeftFolder" );
			item.Text = leftFolder;
			item.Click += new System.EventHandler( this.ShowLeftFolder );
			if( Directory.Exists( leftFolder ) == true )
			{
				MDriveType leftDriveType = DriveImageHelper.Instance.GetDriveType( leftFolder );
				item.Image = DriveImageHelper.Instance.GetDevice16x16Image( leftDriveType );
			}
			else if( this.mSelectedDestinationActivityPanel != null )
			{
				JobInfo jobInfo = this.mSelectedDestinationActivityPanel.JobInfo;
				string fileName = ConfigManager.Instance.PathToConfig( @"instances\" + jobInfo.Id.ToString() + ".xml" );
				XMLSettings.Settings instanceSettings = new XMLSettings.Settings( "", fileName );
				MDriveType leftDriveType = (MDriveType) instanceSettings.GetSettingInt( "Instance", "LeftDriveType", 0 );
				item.Image = DriveImageHelper.Instance.GetDevice16x16Image( leftDriveType );
				item.Text = String.Format( "{0} - {1}", leftFolder, this.resourcesFormStrings.GetString( "DestinationNotAvailable.Text" ) );
			}
			this.m_PopupFromCode.SubItems.Add( item );

			// Right Recycle Bin
			item = new DevComponents.DotNetBar.ButtonItem( "RightFolder" );
			item.Text = rightFolder;
			item.Click += new System.EventHandler( this.ShowRightFolder );
			if( Directory.Exists( rightFolder ) == true )
			{
				MDriveType rightDriveType = DriveImageHelper.Instance.GetDriveType( rightFolder );
				item.Image = DriveImageHelper.Instance.GetDevice16x16Image( rightDriveType );
			}
			else if( this.mSelectedDestinationActivityPanel != null )
			{
				JobInfo jobInfo = this.mSelectedDestinationActivityPanel.JobInfo;
				string fileName = ConfigManager.Instance.PathToConfig( @"instances\" + jobInfo.Id.ToString() + ".xml" );
				XMLSettings.Settings instanceSettings = new XMLSettings.Settings( "", fileName );
				MDriveType rightDriveType = (MDriveType) instanceSettings.GetSettingInt( "Instance", "RightDriveType", 0 );
				item.Image = DriveImageHelper.Instance.GetDevice16x16Image( rightDriveType );
				item.Text = String.Format( "{0} - {1}", rightFolder, this.resourcesFormStrings.GetString( "DestinationNotAvailable.Text" ) );
			}
				
			this.m_PopupFromCode.SubItems.Add( item );
		}

		/// <summary>
		/// Reads the path back from the item text. A not-available suffix does not change the
		/// result because only the drive root is used; for example, "E:\Sync - &lt;suffix&gt;"
		/// still gives E:\. Explorer opens only when that drive's recycle folder exists.
		/// </summary>
		private void ShowLeftFolder( object sender, System.EventArgs e )
		{
			DevComponents.DotNetBar.BaseItem item = sender as DevComponents.DotNetBar.BaseItem;
			if( item == null )
			{
				return;
			}

			DevComponents.DotNetBar.ButtonItem buttonItem = (DevComponents.DotNetBar.ButtonItem) this.m_PopupFromCode.SubItems[ "LeftFolder" ];
			if( buttonItem != null && buttonItem.Text != null )
			{
				string sRecyclePath = this.GetRecycleBinPath( Directory.GetDirectoryRoot( buttonItem.Text ) );
				if( Directory.Exists( sRecyclePath ) == true )
				{
					Shell32.ShellExecuteA( 0, "explore", sRecyclePath, null, null, Shell32.SW_SHOWNORMAL );
				}
			}
		}

		/// <summary>
		/// Mirrors ShowLeftFolder for the RightFolder item.
		/// </summary>
		private void ShowRightFolder( object sender, System.EventArgs e )
		{
			DevComponents.DotNetBar.BaseItem item = sender as DevComponents.DotNetBar.BaseItem;
			if( item == null )
			{
				return;
			}

			DevComponents.DotNetBar.ButtonItem buttonItem = (DevComponents.DotNetBar.ButtonItem) this.m_PopupFromCode.SubItems[ "RightFolder" ];
			if( buttonItem != null && buttonItem.Text != null )
			{
				string sRecyclePath = this.GetRecycleBinPath( Directory.GetDirectoryRoot( buttonItem.Text ) );
				if( Directory.Exists( sRecyclePath ) == true )
				{
					Shell32.ShellExecuteA( 0, "explore", sRecyclePath, null, null, Shell32.SW_SHOWNORMAL );
				}
			}
		}

		private void mViewDeletedFilesButtonItem_MouseDown( object sender, System.Windows.Forms.MouseEventArgs e )
		{
			// Stores the press point shifted 110 pixels down, treated as form client coordinates
			// and converted to screen coordinates; for example, a press at (20, 30) becomes client
			// point (20, 140) before conversion.
			this.cursorPoint = this.PointToScreen( new Point( e.X, e.Y + 110 ) );
		}

		private void mDotNetBarManager_PopupShowing( object sender, System.EventArgs e )
		{
			DevComponents.DotNetBar.BaseItem item = sender as DevComponents.DotNetBar.BaseItem;

		}

		private void MainForm2_Activated(object sender, System.EventArgs e)
		{
			this.isActive = true;
		}

		private void MainForm2_Deactivate(object sender, System.EventArgs e)
		{
			this.isActive = false;
		}

		private void MainForm2_FormClosed( object sender, System.Windows.Forms.FormClosedEventArgs e )
		{
			// Turns off count updates for all message sinks, undoing the DoUpdateCounts(true) call
			// made in Load.
			this.DoUpdateCounts( false );
		}
	}
}
