/*
 * Exercises the AutoSync tray program end to end. A test either runs AutoSyncShell.Main and drives
 * the program until it ends, or builds an AutoSyncMonitorShell and calls its private handlers, and
 * those of MainForm2, ErrorLogDlg and their panels, by reflection through Call. Dialogs the
 * program raises are answered by handlers given to Suite.OnForms; these fill in fields, press
 * buttons and return true once they have answered the dialog the test waits for. Tests that need
 * real syncing start the AutoSyncService engine and add a plan with AddPlan, then wait with Until,
 * which keeps the message loop turning, and Dispose stops that engine after every test.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using Galvilix.BMU;
using Galvilix.DataClad;
using Galvilix.DataClad.Providers;
using Galvilix.DataClad.UI;
using Galvilix.DataClad.Utility;
using Galvilix.Interop;
using Galvilix.Utility;
using Gartelix.Client;
using Gartelix.Client.AutoSync;
using Gartelix.Client.Classes;
using Xunit;

namespace Gartelix.Tests.AutoSync
{
    /// <summary>
    /// AutoSync, run through AutoSyncShell.Main and the classes AutoSyncMonitorShell joins, with
    /// the engine service stand-in where a test needs it.
    /// </summary>
    public class AutoSyncTests : IDisposable
    {
        /// <summary>
        /// Created anew for every test, since xUnit makes a new instance of the class per test;
        /// NewDir puts each test's folders under it, so folders named A and B in different tests do
        /// not collide.
        /// </summary>
        private string mHome = Suite.NewHome();
        /// <summary>
        /// The caption the shell is told to take through Suite.Set; the first test checks it, and
        /// the launcher test finds the running shell's window by it with FindWindow.
        /// </summary>
        private const string Title = "Gartelix AutoSync Test Monitor";

        /// <summary>
        /// Runs before every test. ScheduleVerifyTime is reset to 0 so no due verify time carries
        /// over from another test, and ClientShell's private Setup is invoked on the AutoSyncShell
        /// singleton, so tests that build an AutoSyncMonitorShell directly find the shared instance
        /// prepared.
        /// </summary>
        public AutoSyncTests()
        {
            Suite.Set("CurrentUICulture", "en-US");
            Suite.Set("MonitorShellWindow", Title);
            RegistryConfigInfo.Instance.SetValue("ScheduleVerifyTime", "0");
            Directory.CreateDirectory(Branding.GetProductDataPath()); // as AutoSyncShell.Main makes it
            typeof(ClientShell).GetMethod("Setup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(AutoSyncShell.Instance, null);
        }

        /// <summary>
        /// DoOnStop is called whether or not the test started the engine; the loop after it gives
        /// ten rounds of DoEvents with 100 ms sleeps, about one second.
        /// </summary>
        public void Dispose()
        {
            new BMUService("AutoSyncService").DoOnStop();
            // what the program's windows still had queued runs here, not in the next test's dialogs
            for (int i = 0; i < 10; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Returns the full path, so the wizard, the plan rules and the asserts all work with the
        /// same absolute path strings.
        /// </summary>
        private string NewDir(string name)
        {
            return Directory.CreateDirectory(Path.Combine(mHome, name)).FullName;
        }

        /// <summary>
        /// Finds the method by name alone among public and private instance methods of the object's
        /// runtime type, so an overloaded name makes GetMethod throw AmbiguousMatchException and an
        /// unknown one gives null and then a NullReferenceException. Arguments go through as given,
        /// with null as the sender of event handlers, and exceptions from the called method arrive
        /// wrapped in TargetInvocationException.
        /// </summary>
        private static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        /// <summary>
        /// Main is private and static, so it is reached by reflection; args is wrapped in an object
        /// array so the whole string array becomes Main's one parameter instead of being spread
        /// over several.
        /// </summary>
        private static void RunMain(params string[] args)
        {
            typeof(AutoSyncShell).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }

        /// <summary>
        /// Null when no monitor shell is open; the first test uses it to queue the exit click on
        /// the shell's own thread.
        /// </summary>
        private static AutoSyncMonitorShell Shell()
        {
            return Application.OpenForms.OfType<AutoSyncMonitorShell>().FirstOrDefault();
        }

        /// <summary>
        /// True while any open form is shown modally, such as a message box; handlers wait for it
        /// to be false before they treat the manager as the window the user is looking at.
        /// </summary>
        private static bool Modal()
        {
            return Application.OpenForms.OfType<Form>().Any(f => f.Modal);
        }

        // Answers a message box with the button of that text.
        private static bool Press(Form f, string text)
        {
            // The button's text doubles as the DialogResult name parsed below, so only texts like
            // OK or Yes can be pressed, and setting DialogResult on a form shown modally closes it
            // with that result. False when the form has no such button, which stops the handlers'
            // && chains before they record anything.
            bool found = f.Controls.OfType<Button>().Any(x => x.Text == text);
            if (found)
            {
                f.DialogResult = (DialogResult)Enum.Parse(typeof(DialogResult), text);
            }
            return found;
        }

        // A plan's sink as the engine hands it out: only its name and id answer.
        private class Sink : RealProxy
        {
            /// <summary>
            /// A RealProxy over the interface, so GetTransparentProxy gives an object castable to
            /// IMessageSinkController whose every call lands in Invoke.
            /// </summary>
            public Sink() : base(typeof(IMessageSinkController)) { }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                // GetName answers Docs, which is why the alerts and balloons below name the plan
                // Docs; any other method answers the fixed Guid, with no out arguments and no call
                // context.
                return new ReturnMessage(call.MethodName == "GetName" ? "Docs" : (object)Guid.Parse("0b5e1d6e-0000-4000-8000-000000000001"), null, 0, null, call);
            }
        }

        // The balloon the tray icon shows (Mono's NotifyIcon.BalloonWindow), by its text.
        private static Form Balloon(string text)
        {
            // BalloonWindow is internal to Mono's WinForms, so it is matched by type name and its
            // private text field is read through Suite.Field. Null until the balloon is open,
            // which is why callers wrap it in Until.
            return Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.GetType().Name == "BalloonWindow" && Suite.Field<string>(f, "text") == text);
        }

        // Clicks a balloon as the user does.
        private static void Click(Form balloon)
        {
            // Invokes the balloon's private mouse-down handler with one left click at 0,0, then
            // pumps messages so whatever the click starts, such as opening a page or a window,
            // gets under way.
            Call(balloon, "HandleMouseDown", balloon, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            Application.DoEvents();
        }

        /// <summary>
        /// A first start with StartupDelayFlag set walks the whole user path: the handler fills the
        /// wizard with folders A and B and the plan name Docs, closes the evaluation form, waits
        /// for the manager to list the plan once one.txt has reached B, then asks the shell to exit
        /// and confirms the Exit box. The asserts after RunMain check what the run left behind.
        /// </summary>
        [Fact]
        public void FirstStartMakesAPlanWithTheWizardSyncsItShowsItLiveAndExitsOnConfirm()
        {
            string a = NewDir("A"), b = NewDir("B"), title = null, exit = null;
            File.WriteAllText(Path.Combine(a, "one.txt"), "1");
            // Set before the run; the assert on False at the end checks that the first start
            // cleared it.
            RegistryConfigInfo.Instance.SetValue("StartupDelayFlag", "True");
            JobItemPanel panel = null;
            Suite.OnForms(f =>
            {
                if (f is AutoSyncMonitorShell)
                {
                    title = f.Text;
                }
                else if (f.GetType().Name == "ConfigWizardForm")
                {
                    TextBox left = Suite.Field<TextBox>(f, "mLeftTextBox");
                    // The handler sees the wizard more than once: while the left box is empty it
                    // fills the source folder, and on any later call it fills the target folder
                    // and the plan name, clicking Next each time.
                    if (left.Text.Length == 0)
                    {
                        left.Text = a;
                    }
                    else
                    {
                        Suite.Field<TextBox>(f, "mRightTextBox").Text = b;
                        Suite.Field<TextBox>(f, "mNameTextBox").Text = "Docs";
                    }
                    Suite.Field<Button>(f, "mNextButton").PerformClick();
                }
                else if (f is EvalForm)
                {
                    f.Close();
                }
                else if (f is MainForm2 && panel == null && !Modal() && File.Exists(Path.Combine(b, "one.txt")))
                {
                    panel = Suite.Field<PanelListBox>(f, "mMainJobListPanel").Controls.OfType<JobItemPanel>().Single();
                    // BeginInvoke queues the exit click on the shell's thread, so it runs after
                    // this handler returns rather than inside it.
                    Shell().BeginInvoke(new MethodInvoker(() => Call(Shell(), "mExitMenuItem_Click", null, EventArgs.Empty)));
                }
                else if (f.Text.StartsWith("Exit") && Press(f, "OK"))
                {
                    // Returning true only here, after the Exit box has been answered OK, marks the
                    // dialog the test waits for.
                    exit = f.Text;
                    return true;
                }
                return false;
            });
            RunMain();
            // Pumps what the closed windows still had queued before the asserts run.
            Application.DoEvents();
            Assert.Equal(Title, title);
            Assert.Equal("Docs", panel.JobInfo.Name);
            Assert.NotNull(exit);
            Assert.Equal("1", File.ReadAllText(Path.Combine(b, "one.txt")));
            // The product data folder gains an instances folder for the new plan.
            Assert.True(Directory.Exists(Path.Combine(Branding.GetProductDataPath(), "instances")));
            Assert.Equal("False", RegistryConfigInfo.Instance.GetValue("StartupDelayFlag", null));
            // A fresh ProxyEngineController finds the engine not running, so exiting through the
            // tray menu stopped it.
            Assert.Equal(StatusCode.StatusNotRunning, new ProxyEngineController().GetStatus());
        }

        /// <summary>
        /// One handler, used for two RunMain calls, checks how the shell answers the launcher's
        /// window messages. It looks up the shell's window by Title each time; FindWindow gives 0
        /// until that window exists, hence the window &gt; 0 test.
        /// </summary>
        [Fact]
        public void TheLaunchersOpenAndQuitMessagesAndTheEndOfTheSessionShowTheManagerOrEndTheProgram()
        {
            bool opened = false, sent = false;
            // A registered message number is the same in every process that registers the same
            // name. quit and closeApp are captured by the lambda, so changing them before the
            // second run changes what the same handler sends.
            uint quit = (uint)User32.RegisterWindowMessage("QuitGartelixAutoSync");
            int closeApp = 0;
            Func<Form, bool> user = f =>
            {
                int window = User32.FindWindow(null, Title);
                if (f is EvalForm)
                {
                    f.Close();
                }
                else if (f is MainForm2 && !Modal())
                {
                    opened = true;
                    // SendMessage waits until the shell has handled it: in the first run this is
                    // the registered quit message with 0 as its last argument, in the second an
                    // end of session with ENDSESSION_CLOSEAPP, and either way the program has to
                    // end for RunMain to return.
                    User32.SendMessage(window, quit, 0, closeApp);
                    return true;
                }
                else if (f is AutoSyncMonitorShell && window > 0 && !sent)
                {
                    sent = true;
                    // an end of session that does not close applications leaves it running
                    User32.SendMessage(window, (uint)AutoSyncMonitorShell.WM_ENDSESSION, 1, 0);
                    // The open message has the shell show the manager, which the branch above then
                    // answers with the quit message.
                    User32.SendMessage(window, User32.RegisterWindowMessage("OpenGartelixAutoSync"), 0, 0);
                }
                return false;
            };
            Suite.OnForms(user);
            RunMain("--no_ui");
            Assert.True(opened);
            // The second run replaces the quit message by an end of session that does close
            // applications; opened and sent are reset so the handler goes through the same steps
            // again.
            quit = (uint)AutoSyncMonitorShell.WM_ENDSESSION;
            closeApp = AutoSyncMonitorShell.ENDSESSION_CLOSEAPP;
            opened = sent = false;
            Suite.OnForms(user);
            RunMain("--no_ui");
            Assert.True(opened);
        }

        /// <summary>
        /// Feeds each engine status to the private UpdateSystemTrayIcon and checks which of the
        /// shell's tray icons and which tooltip it picks.
        /// </summary>
        [Fact]
        public void TrayIconAndTooltipFollowTheEngineStatus()
        {
            using (AutoSyncMonitorShell shell = new AutoSyncMonitorShell(new string[0]))
            {
                // mSysTrayIcons is filled by InitializeSysTrayIcon, so it is read only after that
                // call.
                Call(shell, "InitializeSysTrayIcon");
                Icon[] icons = Suite.Field<Icon[]>(shell, "mSysTrayIcons");
                // Each row holds a status, an index into mSysTrayIcons and the tooltip. Idle with
                // the error flag gives icon 3 and the error text, so the error flag outweighs
                // idle; progress and shutdown share icon 5 and one text, while not running and
                // paused share icon 0 with different texts.
                object[,] cases =
                {
                    { StatusCode.StatusIdle | StatusCode.StatusError, 3, "An error occurred while syncing your files." },
                    { StatusCode.StatusNotRunning, 0, "Please ensure " + shell.mProductName + " is running and try again" },
                    { StatusCode.StatusIdle, 1, "Your files are backed up." },
                    { StatusCode.StatusPaused, 0, shell.mProductName + " is suspended." },
                    { StatusCode.StatusPending, 2, "Items pending" },
                    { StatusCode.StatusProgress, 5, "Sync in progress..." },
                    { StatusCode.StatusShutdown, 5, "Sync in progress..." },
                };
                for (int i = 0; i < cases.GetLength(0); i++)
                {
                    Call(shell, "UpdateSystemTrayIcon", cases[i, 0]);
                    // Assert.Same requires the very Icon object from the array, not an equal one.
                    Assert.Same(icons[(int)cases[i, 1]], shell.NotifyIcon.Icon);
                    Assert.Equal(cases[i, 2], shell.NotifyIcon.Text);
                }
            }
        }

        /// <summary>
        /// Calls the shell's handler for a finished processing event with the proxy sink and reads
        /// the text its desktop alert was given, then toggles alerts from the tray menu.
        /// </summary>
        [Fact]
        public void DesktopAlertsTellWhatHappenedToEachExistingFile()
        {
            string file = Path.Combine(NewDir("A"), "one.txt");
            File.WriteAllText(file, "1");
            IMessageSinkController sink = (IMessageSinkController)new Sink().GetTransparentProxy();
            using (AutoSyncMonitorShell shell = new AutoSyncMonitorShell(new string[0]))
            {
                Call(shell, "SetUpMessageDelegates");
                Call(shell, "InitializeDesktopAlerts");
                // Reading Handle creates the shell's window without showing it; the handle itself
                // is not used further.
                IntPtr handle = shell.Handle;
                NotificationForm alert = Suite.Field<NotificationForm>(shell, "mDesktopAlert");
                // finish clears the alert first, so an empty result means the event gave no alert
                // rather than the text left by the case before.
                Func<ProcessingEventArgs, string> finish = e =>
                {
                    alert.Message = "";
                    Call(shell, "MessageSinkController_OnProcessingFinish", sink, e);
                    Application.DoEvents();
                    return alert.Message;
                };
                // Two files copied left to right; the expected text is built from the same stats
                // object, so the test follows however ToStringBuilder words the summary.
                SyncPairStats stats = new SyncPairStats { CopiedLeftToRight = 2 };
                // A success on an existing file names its full path and the plan, Docs from the
                // proxy sink; sent and synchronized give different verbs.
                Assert.Equal(file + " sent to Docs", finish(new ProcessingEventArgs(file, ResultCode.ResultOk, ProcessingEventArgs.ActionTypes.AtSent, null)));
                Assert.Equal(file + " synced for Docs", finish(new ProcessingEventArgs(file, ResultCode.ResultOk, ProcessingEventArgs.ActionTypes.AtSynchronized, null)));
                // A job-finished event carries no file, only the pair's stats, and its alert is
                // the stats summary.
                Assert.Equal(stats.ToStringBuilder() + " synced for Docs", finish(new ProcessingEventArgs(null, ResultCode.ResultOk, ProcessingEventArgs.ActionTypes.AtSynchronized,
                    new FileCopySyncInfo(FileCopySyncInfo.FCS_SyncTypes.FST_SyncJobFinhished, stats))));
                // A low-space failure names the file by its bare name, one.txt, with the plan in
                // brackets.
                Assert.Equal("Sync failed: one.txt (Docs)", finish(new ProcessingEventArgs(file, ResultCode.SYNC_INCOMPLETE_LOW_SPACE, ProcessingEventArgs.ActionTypes.AtSynchronized, null)));
                // ResultCantProcess gives no alert, and neither does a success on a file that does
                // not exist, here one.txt.gone.
                Assert.Equal("", finish(new ProcessingEventArgs(file, ResultCode.ResultCantProcess, ProcessingEventArgs.ActionTypes.AtSynchronized, null)));
                Assert.Equal("", finish(new ProcessingEventArgs(file + ".gone", ResultCode.ResultOk, ProcessingEventArgs.ActionTypes.AtSent, null)));

                // Show alerts, from the tray menu, switches them off and on and keeps the choice
                Call(shell, "mShowAlertsMenuItem_Click", null, EventArgs.Empty);
                // Switching alerts off leaves the field null and saves False under Behavior in the
                // user settings; the second click brings back both the form and True.
                Assert.Null(Suite.Field<NotificationForm>(shell, "mDesktopAlert"));
                Assert.Equal("False", AutoSyncShell.Instance.UserSettings.GetSettingStr("Behavior", "ShowDesktopAlerts", null));
                Call(shell, "mShowAlertsMenuItem_Click", null, EventArgs.Empty);
                Assert.NotNull(Suite.Field<NotificationForm>(shell, "mDesktopAlert"));
                Assert.Equal("True", AutoSyncShell.Instance.UserSettings.GetSettingStr("Behavior", "ShowDesktopAlerts", null));
            }
        }

        [Fact]
        public void AMissingUICultureShowsTheLaunchErrorBox()
        {
            string caption = null;
            // With CurrentUICulture unset the program shows its launch error box instead of
            // starting. Assigning the caption inside the condition records it, and the comparison
            // with null is true for any caption, so the handler returns true once the box is
            // answered OK.
            Suite.Set("CurrentUICulture", null);
            Suite.OnForms(f => f.Text.EndsWith("launch error") && Press(f, "OK") && (caption = f.Text) != null);
            RunMain();
            Assert.Equal("Gartelix AutoSync launch error", caption);
        }

        /// <summary>
        /// Raises engine notices through the shell's OnNotifyUser handler with the proxy sink and
        /// clicks each balloon: an info notice with a link opens it in the browser, a warning
        /// without one opens nothing, and an auto-clear error opens the manager.
        /// </summary>
        [Fact]
        public void BalloonsOfEngineNoticesAndTheCloseReminderDoWhatTheirClickAsks()
        {
            IMessageSinkController sink = (IMessageSinkController)new Sink().GetTransparentProxy();
            Assert.True(new BMUService("AutoSyncService").DoOnStart());
            // Setting DialogResult closes the form, and Cancel compared with 0 is always true, so
            // the handler counts the form as answered.
            Suite.OnForms(f => f is EvalForm && (f.DialogResult = DialogResult.Cancel) != 0); // the trial's form that opening the manager shows
            using (AutoSyncMonitorShell shell = new AutoSyncMonitorShell(new string[0]))
            {
                IntPtr handle = shell.Handle;
                Call(shell, "InitializeSysTrayIcon");
                Action<NotifyUserEventArgs.NotifyUserFlag, string, string> notify = (flag, text, url) =>
                {
                    Call(shell, "MessageSinkController_OnNotifyUser", sink, new NotifyUserEventArgs(flag, "Docs", text, url));
                    // The balloon is looked up by the very text passed in, and it is clicked only
                    // once it is open.
                    Until(() => Balloon(text) != null);
                    Click(Balloon(text));
                };
                notify(NotifyUserEventArgs.NotifyUserFlag.NotifyInfo, "Renew", "http://127.0.0.1/renew");
                // The click on the info balloon puts its link into Suite.BrowserLog, which WaitFor
                // reads until an entry with renew appears.
                Assert.Contains("http://127.0.0.1/renew", Suite.WaitFor(Suite.BrowserLog, "renew"));
                notify(NotifyUserEventArgs.NotifyUserFlag.NotifyWarning, "Low space", null);
                // A warning without a link opens no manager when clicked.
                Assert.Empty(Application.OpenForms.OfType<MainForm2>());
                notify(NotifyUserEventArgs.NotifyUserFlag.NotifyErrorAutoClear, "Drive gone", null);
                Until(() => Application.OpenForms.OfType<MainForm2>().Any());

                // the reminder that the program goes on syncing from the tray closes the window once clicked, and then stays away
                string reminder = shell.mProductName + " keeps syncing while this window is closed. Click here to close it.";
                // The reminder is shown while the manager opened above is still up; clicking it
                // closes the manager and saves RemindCloseMainWindow as False in the shared
                // config, so the second call shows no balloon.
                shell.SuggestCloseMainWindow();
                Until(() => Balloon(reminder) != null);
                Click(Balloon(reminder));
                Until(() => !Application.OpenForms.OfType<MainForm2>().Any());
                Assert.Equal("False", ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Shared, "Behavior", "RemindCloseMainWindow", null));
                shell.SuggestCloseMainWindow();
                // One round of pumping gives a balloon the chance to appear before Balloon is
                // checked for null.
                Application.DoEvents();
                Assert.Null(Balloon(reminder));
            }
        }

        [Fact]
        public void ScheduledVerifyRunsOnceEveryConfiguredPeriod()
        {
            // with no due time stored yet, the first one is a period away and the hourly tick leaves it
            using (AutoSyncMonitorShell shell = new AutoSyncMonitorShell(new string[0]))
            {
                // first is read after the shell has been built, so it holds whatever construction
                // stored over the 0 the test constructor set; the tick must leave it unchanged.
                object first = RegistryConfigInfo.Instance.GetValue("ScheduleVerifyTime", "0");
                Call(shell, "mScheduleVerifyTimer_Tick", null, EventArgs.Empty);
                Assert.Equal(first, RegistryConfigInfo.Instance.GetValue("ScheduleVerifyTime", "0"));
            }
            // A due time one minute in the past, stored as DateTime ticks in a string, makes the
            // next tick run the verify and store a new due time.
            RegistryConfigInfo.Instance.SetValue("ScheduleVerifyTime", DateTime.Now.AddMinutes(-1).Ticks.ToString());
            using (AutoSyncMonitorShell shell = new AutoSyncMonitorShell(new string[0]))
            {
                Func<long> due = () => long.Parse((string)RegistryConfigInfo.Instance.GetValue("ScheduleVerifyTime", "0"));
                Call(shell, "mScheduleVerifyTimer_Tick", null, EventArgs.Empty);
                long next = due();
                // The period is six hours: next is the tick's time plus 6 h, and DateTime.Now here
                // is read after the tick, so next lies at or below Now plus 6 h and above Now plus
                // 5.9 h as long as less than six minutes passed since the tick.
                Assert.InRange(new DateTime(next), DateTime.Now.AddHours(5.9), DateTime.Now.AddHours(6));
                Call(shell, "mScheduleVerifyTimer_Tick", null, EventArgs.Empty);
                // The new due time is hours away, so a second tick changes nothing.
                Assert.Equal(next, due());
            }
        }

        /// <summary>
        /// Fills a plan's error database by hand and drives ErrorLogDlg over it: sorting, the long
        /// description, the hover tooltip, clearing checked rows and clearing all.
        /// </summary>
        [Fact]
        public void ErrorLogListsSortsDescribesAndClearsAPlansErrors()
        {
            string id = Guid.NewGuid().ToString();
            // A plan's errors live in instances/<id>/<id>-errors.db3 under the product data
            // folder, the file ErrorLogDlg reads for the id it is given.
            string db = Path.Combine(Branding.GetProductDataPath(), "instances", id, id + "-errors.db3");
            Directory.CreateDirectory(Path.GetDirectoryName(db));
            SQLiteFileError errors = new SQLiteFileError(db);
            foreach (string f in new[] { "/x/a.txt", "/x/b.txt", "/x/c.txt" })
            {
                // Three errors, all with code 1, for files a, b and c.
                errors.Add(1, f);
            }
            using (AutoSyncMonitorShell shell = new AutoSyncMonitorShell(new string[0]))
            using (ErrorLogDlg dlg = new ErrorLogDlg(shell, id, "Docs"))
            {
                dlg.Show();
                ListView list = Suite.Field<ListViewItemHover>(dlg, "mListView");
                Assert.Equal("Error log - Docs", dlg.Text);
                Assert.Equal(3, list.Items.Count);
                // After two clicks on column 3 the rows are in descending order of that column: c,
                // b, a, so c.txt comes first.
                Call(dlg, "mListView_ColumnClick", list, new ColumnClickEventArgs(3));
                Call(dlg, "mListView_ColumnClick", list, new ColumnClickEventArgs(3));
                Assert.Equal("c.txt", list.Items[0].SubItems[3].Text);
                // The long description starts with the Tag of the selected row and a blank line.
                Assert.StartsWith(list.SelectedItems[0].Tag.ToString() + "\r\n\r\n", Suite.Field<Control>(dlg, "mLongDescriptionLabel").Text);
                ToolTip tip = Suite.Field<ToolTip>(dlg, "mListViewToolTip");
                // Hover on row 1, column 4: with rows c, b, a that is b.txt, and the tooltip shows
                // its full path; leaving the item, with false, clears it again.
                Call(dlg, "mListView_ItemHover", list, new ListViewItemHover.ItemHoverEventArgs(1, 4, true));
                Assert.Equal("/x/b.txt", tip.GetToolTip(list));
                Call(dlg, "mListView_ItemHover", list, new ListViewItemHover.ItemHoverEventArgs(1, 4, false));
                Assert.Equal("", tip.GetToolTip(list));
                // Only the checked row, c.txt, is cleared, from the list and from the database,
                // read back through a new SQLiteFileError.
                list.Items[0].Checked = true;
                Call(dlg, "mClearButton_Click", null, EventArgs.Empty);
                Assert.Equal(2, list.Items.Count);
                Assert.Equal(2, new SQLiteFileError(db).GetAll().Count);
                string notice = null;
                Suite.OnForms(f => f.Text == "Troubleshooting" && Press(f, "OK") && (notice = f.Text) != null);
                // Setting Checked raises the change at once, and the Troubleshooting box it shows
                // is answered by the handler before the next line runs.
                Suite.Field<CheckBox>(dlg, "mHideTransientCheckBox").Checked = true;
                Assert.NotNull(notice);
                // Clear all empties both the list and the database.
                Call(dlg, "mClearAllButton_Click", null, EventArgs.Empty);
                Assert.Empty(list.Items);
                Assert.Empty(new SQLiteFileError(db).GetAll());
            }
        }
        /// <summary>
        /// Polls done up to 300 times with DoEvents and a 100 ms sleep between, about 30 seconds,
        /// so window messages and BeginInvoke calls keep running while the test waits. done is
        /// checked once more for the assert, and the CallerLineNumber attribute puts the calling
        /// wait's position into the failure message.
        /// </summary>
        private static void Until(Func<bool> done, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            for (int t = 0; t < 300 && !done(); t++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
            }
            Assert.True(done(), "line " + line);
        }

        // Starts the engine service and gives it a plan between the left and the right folder; the plan's sink.
        private static IMessageSinkController AddPlan(string left, string right, Hashtable criteria)
        {
            // DoOnStart must report success before a job is added. The first rule row holds the
            // left folder and the second the right one; Single then requires the engine to hold
            // exactly one plan, so a test calls AddPlan at most once.
            Assert.True(new BMUService("AutoSyncService").DoOnStart());
            ProcessingRules rules = new ProcessingRules();
            rules.ProcessingRule.AddProcessingRuleRow("469CBA5B-2410-4582-8E72-CBAC8269483E", null, left);
            rules.ProcessingRule.AddProcessingRuleRow("8149A463-37C3-40A0-9A97-4C0803913CAC", null, right);
            AutoSyncShell.Instance.Facade.AddJob(criteria, rules);
            return AutoSyncShell.Instance.Facade.GetEngineController().EnumMessageSinkControllers().Single();
        }

        /// <summary>
        /// Syncs through Verify, a drive's arrival and pause and resume, then opens the deleted
        /// files folder and removes the plan.
        /// </summary>
        [Fact]
        public void ThePlanListPausesResumesVerifiesShowsDeletedFilesAndRemovesAPlan()
        {
            string a = NewDir("A"), b = NewDir("B");
            Hashtable criteria = new Hashtable();
            criteria["name"] = "Docs";
            AddPlan(a, b, criteria);
            using (AutoSyncMonitorShell shell = new AutoSyncMonitorShell(new string[0]))
            {
                // Verify, and a drive that arrives, sync what the plan's watcher did not see
                Call(shell, "LoadProcessingRulesManager");
                IMessageSinkController sink = AutoSyncShell.Instance.Facade.EnumJobs(ProviderType.Synchronize).Single().Controller;
                Until(() => sink.GetStatus() == StatusCode.STATUS_WAITING);
                // With the plan's watcher off a new file is not copied on its own, which the
                // one-second sleep and the assert after it check, so only the Verify menu item
                // brings verify.txt to B.
                AutoSyncShell.Instance.Facade.EnableWatcher(sink.GetMessageSinkId(), false);
                File.WriteAllText(Path.Combine(a, "verify.txt"), "v");
                System.Threading.Thread.Sleep(1000);
                Assert.False(File.Exists(Path.Combine(b, "verify.txt")));
                Call(shell, "mVerifySyncJobsMenuItem_Click", null, EventArgs.Empty);
                Until(() => File.Exists(Path.Combine(b, "verify.txt")));
                File.WriteAllText(Path.Combine(a, "drive.txt"), "d");
                Call(shell, "SetDeviceHandle");
                // A 20-byte block of five 32-bit fields, each written at its offset, the first
                // holding the block's own size, 20. It goes with the window message below through
                // Mono's XplatUI.SendMessage, reached by reflection because that class and its Msg
                // enum are internal.
                IntPtr volume = System.Runtime.InteropServices.Marshal.AllocHGlobal(20);
                foreach (int[] field in new[] { new[] { 0, 20 }, new[] { 4, 2 }, new[] { 8, 0 }, new[] { 12, 1 << 3 }, new[] { 16, 0 } })
                {
                    System.Runtime.InteropServices.Marshal.WriteInt32(volume, field[0], field[1]);
                }
                Type xplat = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
                Type msg = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
                xplat.GetMethod("SendMessage", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null)
                    .Invoke(null, new object[] { shell.Handle, Enum.ToObject(msg, 0x219), (IntPtr)0x8000, volume });
                // The send has returned when the block is freed; drive.txt is then expected in B.
                System.Runtime.InteropServices.Marshal.FreeHGlobal(volume);
                Until(() => File.Exists(Path.Combine(b, "drive.txt")));

                using (MainForm2 main = new MainForm2(shell))
                {
                    main.Show();
                    PanelListBox list = Suite.Field<PanelListBox>(main, "mMainJobListPanel");
                    Until(() => list.Controls.Count == 1);
                    // The first click pauses the engine, and new.txt stays in A while the button
                    // reads Resume sync; the second click on the same button resumes and lets it
                    // through.
                    Call(main, "mPauseSyncJobsButtonItem_Click", null, EventArgs.Empty);
                    Until(() => AutoSyncShell.Instance.Facade.GetEngineStatus() == StatusCode.StatusPaused);
                    File.WriteAllText(Path.Combine(a, "new.txt"), "n");
                    Until(() => Suite.Field<DevComponents.DotNetBar.ButtonItem>(main, "mPauseSyncJobsButtonItem").Text == "Resume sync");
                    Assert.False(File.Exists(Path.Combine(b, "new.txt")));
                    Call(main, "mPauseSyncJobsButtonItem_Click", null, EventArgs.Empty);
                    Until(() => File.Exists(Path.Combine(b, "new.txt")));

                    // View deleted files opens the recycle folder of the drive both folders are on
                    string recycle = Path.Combine(Path.GetPathRoot(a), "_Gartelix", "RecycleBin");
                    // made records whether the test creates the recycle folder, so the finally
                    // removes it, together with the _Gartelix folder above it, only in that case.
                    bool made = !Directory.Exists(recycle);
                    Directory.CreateDirectory(recycle);
                    try
                    {
                        Call(main, "mViewDeletedFilesButtonItem_Click", null, EventArgs.Empty);
                        Assert.Contains(recycle, Suite.WaitFor(Suite.BrowserLog, "RecycleBin"));
                    }
                    finally
                    {
                        if (made)
                        {
                            Directory.Delete(Path.GetDirectoryName(recycle), true);
                        }
                    }

                    // Removing a plan asks Confirm Reset, answered Yes; the plan then leaves the
                    // list, the engine and its instances folder.
                    Suite.OnForms(f => f.Text == "Confirm Reset" && Press(f, "Yes"));
                    Call(main, "mRemoveSyncButtonItem_Click", null, EventArgs.Empty);
                    Until(() => list.Controls.Count == 0);
                    Assert.Empty(AutoSyncShell.Instance.Facade.EnumJobs(ProviderType.Synchronize));
                    Assert.False(Directory.Exists(Path.Combine(Branding.GetProductDataPath(), "instances", sink.GetMessageSinkId().ToString())));
                }
            }
        }

        /// <summary>
        /// Sends feedback once to a loopback server and once to the same port after that server is
        /// gone.
        /// </summary>
        [Fact]
        public void FeedbackIsSubmittedOrWhenThatFailsSavedCompressed()
        {
            string caption = null;
            Func<Form, bool> user = f =>
            {
                if (f is FeedbackForm)
                {
                    Suite.Field<TextBox>(f, "mCommentTextBox").Text = "sync stops";
                    Suite.Field<Button>(f, "mSendButton").PerformClick();
                }
                else if (f.GetType().Name == "MessageBoxForm" && Press(f, "OK"))
                {
                    caption = f.Text;
                    return true;
                }
                return false;
            };
            // Created beforehand; when sending fails the feedback is saved there as one
            // Gartelix-*.log.bzip file, which the last assert counts.
            Directory.CreateDirectory(ConfigManager.Instance.LogDir);
            int port = Suite.FreePort();
            // Branding's private mValues dictionary is edited in place so the feedback URL points
            // at a loopback port; the finally puts the old URL back, since Branding.Instance
            // outlives the test.
            System.Collections.Generic.Dictionary<string, string> branding = Suite.Field<System.Collections.Generic.Dictionary<string, string>>(Branding.Instance, "mValues");
            string url = branding["URL.Feedback"];
            branding["URL.Feedback"] = "http://127.0.0.1:" + port + "/feedback";
            try
            {
                using (AutoSyncMonitorShell shell = new AutoSyncMonitorShell(new string[0]))
                {
                    using (Gartelix.WebServices.LoopbackWebServer server = new Gartelix.WebServices.LoopbackWebServer(NewDir("web"), port))
                    {
                        Suite.OnForms(user);
                        // The first send reaches the running server, whose request log holds the
                        // comment, and the program answers Thank you.
                        shell.DoSendFeedback();
                        Assert.Equal("Thank you", caption);
                        Assert.Contains("sync stops", File.ReadAllText(server.RequestLog));
                    }
                    // The server has been disposed here, so nothing listens on the port; the
                    // handler is given again and records Feedback problem over Thank you.
                    Suite.OnForms(user);
                    shell.DoSendFeedback();
                }
            }
            finally
            {
                branding["URL.Feedback"] = url;
            }
            Assert.Equal("Feedback problem", caption);
            Assert.Single(Directory.GetFiles(ConfigManager.Instance.LogDir, "Gartelix-*.log.bzip"));
        }

        /// <summary>
        /// Enters a serial and an address in the registration form and expects the Serial number
        /// box, no registration and no stored key.
        /// </summary>
        [Fact]
        public void RegisteringAnySerialIsRefusedWithTheInvalidSerialBox()
        {
            System.Net.IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
            // The default proxy points at a free port where nothing listens, so web requests made
            // during registration fail to connect; the old proxy is put back after the shell is
            // disposed.
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:" + Suite.FreePort());
            string box = null;
            Suite.OnForms(f =>
            {
                if (f is RegisterEmailForm)
                {
                    // An address in the reserved .invalid domain, which cannot resolve.
                    Suite.Field<TextBox>(f, "mSerialTextBox").Text = "ABCD-1234";
                    Suite.Field<TextBox>(f, "mEmailTextBox").Text = "me@example.invalid";
                    Suite.Field<Button>(f, "mOKButton").PerformClick();
                }
                else if (f.Text == "Serial number" && Press(f, "OK"))
                {
                    box = f.Text;
                    return true;
                }
                return false;
            });
            using (AutoSyncMonitorShell shell = new AutoSyncMonitorShell(new string[0]))
            {
                Assert.False(shell.DoRegister());
                Assert.False(shell.IsRegistered());
            }
            System.Net.WebRequest.DefaultWebProxy = proxy;
            Assert.NotNull(box);
            // The refused serial leaves the stored product key empty.
            Assert.Equal("", ConfigManager.Instance.ProductKey);
        }

        [Fact]
        public void PurchaseAnswersUnpaidOrShowsTheBillingError()
        {
            string box = null;
            using (AutoSyncMonitorShell shell = new AutoSyncMonitorShell(new string[0]))
            {
                // The first call reports false with no purchase result set; then PurchaseResult is
                // set to an exception, which leads to the Purchase Error box and false again.
                Assert.False(shell.DoPurchase());
                eSellerateWebHelper.PurchaseResult = new eSellerateException("card declined");
                Suite.OnForms(f => f.Text == "Purchase Error" && Press(f, "OK") && (box = f.Text) != null);
                Assert.False(shell.DoPurchase());
                Assert.False(shell.IsRegistered());
            }
            Assert.NotNull(box);
        }

        [Fact]
        public void TheEvaluationFormShowsDaysLeftThenExpiryEachTime()
        {
            string shown = "";
            Suite.OnForms(f =>
            {
                if (f is EvalForm)
                {
                    shown += Suite.Field<Label>(f, "mEvaluationVersionLabel").Text + "|" + Suite.Field<Label>(f, "mEnterProductKeyLabel").Text + "\n";
                    f.Close();
                }
                // Each form adds one line ending in a newline, so after three forms the text
                // splits into four parts, the last empty, and the handler returns true.
                return shown.Split('\n').Length == 4;
            });
            using (AutoSyncMonitorShell shell = new AutoSyncMonitorShell(new string[0]))
            {
                // A time bomb of 31 shows 30 days remaining; one of 0 shows the expired texts, and
                // two calls in a row give the same two labels.
                TimeBomb.CreateRegistryTimeBomb(31);
                shell.ShowEvalForm();
                TimeBomb.CreateRegistryTimeBomb(0);
                shell.ShowEvalForm();
                shell.ShowEvalForm();
                string[] lines = shown.Split('\n');
                Assert.Equal(4, lines.Length);
                Assert.StartsWith("Evaluation period remaining: 30 days|", lines[0]);
                Assert.Equal("Evaluation period expired|Your " + shell.mProductName + " evaluation period has expired.", lines[1]);
                Assert.Equal(lines[1], lines[2]);
            }
        }

        /// <summary>
        /// Turns on back-off with a 3-second wait, simulates user input through the shell and
        /// checks that a new file reaches B only after the back-off time.
        /// </summary>
        [Fact]
        public void UserInputHoldsANewFileBackInTheEngineForTheConfiguredInterval()
        {
            string a = NewDir("A"), b = NewDir("B");
            // Back-off settings go into the AutoSync config before the plan and the shell are
            // made.
            ConfigManager.Instance.SaveSettingStr(ConfigManager.ConfigFile.AutoSync, "Behavior", "EnableBackOff", "True");
            ConfigManager.Instance.SaveSettingStr(ConfigManager.ConfigFile.AutoSync, "BackOff", "WaitIntervalSeconds", "3");
            IMessageSinkController sink = AddPlan(a, b, new Hashtable());
            Until(() => sink.GetStatus() == StatusCode.STATUS_WAITING);
            using (AutoSyncMonitorShell shell = new AutoSyncMonitorShell(new string[0]))
            {
                // CheckForUserInput and UpdateStatus together leave BackedOff's time at about now
                // plus the 3 configured seconds.
                Call(shell, "InstallSystemHooks");
                Call(shell, "LoadSettings");
                Call(shell, "CheckForUserInput");
                Call(shell, "UpdateStatus");
                DateTime until = new DateTime(BackedOff.Instance.BackOffTime);
                // The window runs from 2 to 3 seconds ahead: the back-off time is at most now plus
                // 3 s, and the lower bound allows up to a second spent since it was set.
                Assert.InRange(until, DateTime.Now.AddSeconds(2), DateTime.Now.AddSeconds(3));
                File.WriteAllText(Path.Combine(a, "new.txt"), "n");
                Until(() => File.Exists(Path.Combine(b, "new.txt")));
                // The file arrives only after that time has passed.
                Assert.True(DateTime.Now >= until);
            }
        }

        // A shell whose tray icon shows the engine's status and notices, as its Load sets it up.
        private static AutoSyncMonitorShell TrayShell()
        {
            AutoSyncMonitorShell shell = new AutoSyncMonitorShell(new string[0]);
            // Reading Handle creates the window before the tray and message setup; the caller owns
            // the shell and disposes of it.
            IntPtr handle = shell.Handle;
            Call(shell, "InitializeSysTrayIcon");
            Call(shell, "SetUpMessageDelegates");
            Call(shell, "AttachToSyncController");
            return shell;
        }

        [Fact]
        public void AFailedCopyShowsTheTrayErrorUntilTheErrorLogIsCleared()
        {
            string a = NewDir("A"), b = NewDir("B");
            // A file in A named like a folder in B cannot be copied over it, which gives the plan
            // exactly one file error.
            File.WriteAllText(Path.Combine(a, "x"), "file");
            Directory.CreateDirectory(Path.Combine(b, "x"));
            IMessageSinkController sink = AddPlan(a, b, new Hashtable());
            using (AutoSyncMonitorShell shell = TrayShell())
            {
                Until(() => sink.GetFileErrorCount() == 1);
                // UpdateStatus is called by hand so the tooltip follows the engine's status.
                Call(shell, "UpdateStatus");
                Assert.Equal("An error occurred while syncing your files.", shell.NotifyIcon.Text);
                using (ErrorLogDlg dlg = new ErrorLogDlg(shell, sink.GetMessageSinkId().ToString(), sink.GetName()))
                {
                    dlg.Show();
                    // Clearing all the plan's errors in its error log is what brings the tooltip
                    // back to backed up.
                    Call(dlg, "mClearAllButton_Click", null, EventArgs.Empty);
                }
                Call(shell, "UpdateStatus");
                Assert.Equal("Your files are backed up.", shell.NotifyIcon.Text);
            }
        }

        [Fact]
        public void AFolderThatIsGoneRaisesTheAutoClearBalloonWhichOpensTheManagerAndSyncingGoesOnWhenItIsBack()
        {
            string a = NewDir("A"), b = NewDir("B");
            IMessageSinkController sink = AddPlan(a, b, new Hashtable());
            Suite.OnForms(f => f is EvalForm && (f.DialogResult = DialogResult.Cancel) != 0);
            using (AutoSyncMonitorShell shell = TrayShell())
            {
                Call(shell, "LoadProcessingRulesManager");
                Until(() => sink.GetStatus() == StatusCode.STATUS_WAITING);
                // B is still empty here, so a plain Delete succeeds.
                Directory.Delete(b);
                File.WriteAllText(Path.Combine(a, "new.txt"), "n");
                // The balloon's text names the missing folder by its full path.
                string text = b + " is not available. Syncing goes on when it is back.";
                Until(() => Balloon(text) != null);
                Click(Balloon(text));
                Until(() => Application.OpenForms.OfType<MainForm2>().Any());
                Directory.CreateDirectory(b);
                Until(() => File.Exists(Path.Combine(b, "new.txt")));

                // the open plan list sees the folder go and come back; the engine's notices arrive on
                // its own thread, and a control touched there throws, as under a debugger on Windows
                PanelListBox list = Suite.Field<PanelListBox>(Application.OpenForms.OfType<MainForm2>().Single(), "mMainJobListPanel");
                Until(() => list.Controls.Count == 1);
                JobItemPanel panel = (JobItemPanel)list.Controls[0];
                // CheckForIllegalCrossThreadCalls is static, so the finally resets it and later
                // tests run without the check.
                Control.CheckForIllegalCrossThreadCalls = true;
                try
                {
                    // B now holds new.txt, so this delete has to be recursive.
                    Directory.Delete(b, true);
                    File.WriteAllText(Path.Combine(a, "again.txt"), "g");
                    // The panel's private mbDeviceIsConnected follows the folder going away and
                    // coming back, read through Suite.Field.
                    Until(() => !Suite.Field<bool>(panel, "mbDeviceIsConnected"));
                    Directory.CreateDirectory(b);
                    Until(() => File.Exists(Path.Combine(b, "again.txt")));
                    Until(() => Suite.Field<bool>(panel, "mbDeviceIsConnected"));
                }
                finally
                {
                    Control.CheckForIllegalCrossThreadCalls = false;
                }
            }
        }

        [Fact]
        public void AFolderChosenInTheShellExtensionOpensTheWizardWithIt()
        {
            string a = NewDir("A"), left = null;
            Suite.OnForms(f =>
            {
                if (f.GetType().Name == "ConfigWizardForm")
                {
                    left = Suite.Field<TextBox>(f, "mLeftTextBox").Text;
                    f.Close();
                    return true;
                }
                return false;
            });
            using (AutoSyncMonitorShell shell = new AutoSyncMonitorShell(new string[0]))
            {
                IntPtr handle = shell.Handle;
                // Called before the value is written, so the change that follows opens the wizard
                // with that folder as the left one.
                shell.CheckRegistryChanges();
                RegistryConfigInfo.Instance.SetValue(RegistryConfigInfo.Instance.ShellExtKey, "UserSelectedPath", a);
                Until(() => left != null);
            }
            Assert.Equal(a, left);
            // The program removes UserSelectedPath once it has used it.
            Assert.Null(RegistryConfigInfo.Instance.GetValue(RegistryConfigInfo.Instance.ShellExtKey, "UserSelectedPath", null));
        }

        [Fact]
        public void TheLaunchersUpdateArgumentsShowTheUpdateAlert()
        {
            // The launcher's arguments give the update's description, download URL and version in
            // flag and value pairs after --Update.
            using (AutoSyncMonitorShell shell = new AutoSyncMonitorShell(new[] { "--Update", "--Desc", "Faster sync", "--URL", "http://127.0.0.1/setup.exe", "--Ver", "9.0" }))
            {
                // DoUpdate marks an update available with that URL and opens one visible
                // UpdateAlertForm, which the test closes.
                Call(shell, "DoUpdate");
                Assert.True(shell.UpdateAvailable);
                Assert.Equal("http://127.0.0.1/setup.exe", shell.UpdateVersionItem.URL);
                UpdateAlertForm alert = Application.OpenForms.OfType<UpdateAlertForm>().Single();
                Assert.True(alert.Visible);
                alert.Close();
            }
        }
        [Fact]
        public void CheckForUpdatesOffersTheNewerVersionAndOpensItsPage()
        {
            string web = NewDir("web");
            int port = Suite.FreePort();
            Directory.CreateDirectory(Path.Combine(web, "update"));
            File.WriteAllText(Path.Combine(web, "update", "version.txt"), "Version=9.0.0.0\nURL=http://127.0.0.1:" + port + "/setup.exe\n");
            Suite.Set("UpdateVersionURL", "http://127.0.0.1:" + port + "/update/version.txt");
            // Yes on the Update available box sends the setup URL to the browser log.
            Suite.OnForms(f => f.Text == "Update available" && Press(f, "Yes"));
            using (new Gartelix.WebServices.LoopbackWebServer(web, port))
            using (AutoSyncMonitorShell shell = new AutoSyncMonitorShell(new string[0]))
            using (MainForm2 main = new MainForm2(shell))
            {
                // The using blocks dispose the manager, the shell and then the server, in reverse
                // order of creation.
                Call(main, "CheckUpdates");
            }
            Assert.Contains("http://127.0.0.1:" + port + "/setup.exe", Suite.WaitFor(Suite.BrowserLog, "setup.exe"));
        }
        [Fact]
        public void SyncNowOnALowSpacePlanAsksTheUserThenItsIconOpensTheErrorLogAndItsTotalTheFolder()
        {
            string a = NewDir("A"), b = NewDir("B");
            File.WriteAllText(Path.Combine(a, "big.txt"), "no room");
            Hashtable criteria = new Hashtable();
            // A space limit of long.MaxValue, as a string in the criteria, puts every copy into B
            // over the limit, so the plan runs into low space.
            criteria["SpaceDenyLimit"] = long.MaxValue.ToString();
            AddPlan(a, b, criteria);
            int rows = -1;
            Suite.OnForms(f =>
            {
                if (f is ErrorLogDlg)
                {
                    rows = Suite.Field<ListViewItemHover>(f, "mListView").Items.Count;
                    f.Close();
                }
                // rows stays -1 until the error log has been seen, and the handler returns true
                // only then.
                return rows >= 0;
            });
            using (AutoSyncMonitorShell shell = new AutoSyncMonitorShell(new string[0]))
            using (MainForm2 main = new MainForm2(shell))
            {
                Call(shell, "LoadProcessingRulesManager");
                main.Show();
                PanelListBox list = Suite.Field<PanelListBox>(main, "mMainJobListPanel");
                Until(() => list.Controls.Count == 1);
                JobItemPanel panel = (JobItemPanel)list.Controls[0];
                HUD hud = ((ProxyMessageSinkController)panel.MessageSinkController).HUD;
                Call(main, "mSyncNowButtonItem_Click", null, EventArgs.Empty);
                // Sync now leaves one task in the plan's HUD waiting for the user, and the panel's
                // status then ends in User intervention required.
                Until(() => hud.GetUserInterventionTasks().Length == 1);
                Until(() => Suite.Field<Label>(panel, "mStatusLabel").Text.EndsWith(" User intervention required"));
                // The first click on the left folder icon takes the waiting task, leaving none;
                // the second, with nothing waiting, opens the error log, which lists one row.
                Call(panel, "mLeftFolderPictureBox_Click", null, EventArgs.Empty);
                Assert.Empty(hud.GetUserInterventionTasks());
                Call(panel, "mLeftFolderPictureBox_Click", null, EventArgs.Empty);
                Assert.Equal(1, rows);
                // The right total link opens folder B, recorded in the browser log.
                Call(panel, "mRightTotalLinkLabel_LinkClicked", null, null);
                Assert.Contains(b, Suite.WaitFor(Suite.BrowserLog, b));
            }
        }
        [Fact]
        public void HelpAndTheOtherToolsOpenTheirPagesOrStartWhenInstalled()
        {
            // {0} in the landing URL is filled with the product's name, AutoBackup here.
            Suite.Set("LandingURL", "http://127.0.0.1/landing/{0}");
            string share = @"Software\Gartelix\Gartelix Share";
            using (AutoSyncMonitorShell shell = new AutoSyncMonitorShell(new string[0]))
            using (MainForm2 main = new MainForm2(shell))
            {
                Call(main, "mAutoBackupProduct_Click", null, EventArgs.Empty);
                Assert.Contains("http://127.0.0.1/landing/AutoBackup", Suite.WaitFor(Suite.BrowserLog, "AutoBackup"));
                // InstallDir under HKLM makes Share count as installed, so its click starts
                // GartelixLauncher.exe from Suite.Install, with the empty argument list shown as
                // [], instead of opening a page; the finally deletes the key tree again.
                Microsoft.Win32.Registry.LocalMachine.CreateSubKey(share + @"\CurrentVersion").SetValue("InstallDir", Suite.Install);
                try
                {
                    Call(main, "mGartelixShareProduct_Click", null, EventArgs.Empty);
                    Assert.Contains("GartelixLauncher.exe []", Suite.WaitFor(Suite.ProgramsLog, "GartelixLauncher"));
                }
                finally
                {
                    Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(share);
                }
                // DoHelp on the shell opens docs/Help.htm.
                shell.DoHelp();
                Assert.Contains("docs/Help.htm", Suite.WaitFor(Suite.BrowserLog, "Help.htm"));
            }
        }
    }
}
