/*
 * Runs the launcher's Main inside the test process against a fresh home folder, a local web server
 * and per-test app settings, then checks what it launched, logged, migrated and sent. The
 * constructor points the update and metric URLs at that server before any test launches anything.
 * Results are read back from the suite's program and browser logs, the server's request log and
 * the launcher's own log folder. Dispose stops the server and puts AutoStart back to True, so each
 * test starts from the same registry state.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Galvilix.BMU.Tools;
using Galvilix.Utility;
using Gartelix.WebServices;
using Microsoft.Win32;
using Xunit;

namespace Gartelix.Tests.Launcher
{
    /// <summary>
    /// The launcher, run through BMULauncher.Main as the program starts it.
    /// </summary>
    public class LauncherTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own home folder, web
        /// root and port.
        /// </summary>
        private string mHome = Suite.NewHome();
        private string mWeb = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gartelix-web-" + Guid.NewGuid().ToString("N"))).FullName;
        private int mPort = Suite.FreePort();
        private LoopbackWebServer mServer;

        public LauncherTests()
        {
            Suite.Set("ProductType", "Backup");
            Suite.Set("MonitorShellWindow", "Window " + Guid.NewGuid());
            Suite.Set("BuildType", "");
            Suite.Set("AppName", "");
            Suite.Set("CurrentUICulture", "en-US");
            // Field initializers run before the constructor body, so mPort is already set when
            // these URLs are built.
            Suite.Set("UpdateVersionURL", Url("update/version.txt"));
            Suite.Set("UpdateMetricURL", Url("metric"));
            SetAutoStart("True");
            // The server serves files from mWeb, which OfferUpdate fills with version.txt and the
            // installer, and keeps the request log that SendsTheUsageMetric searches.
            mServer = new LoopbackWebServer(mWeb, mPort);
        }

        public void Dispose()
        {
            mServer.Dispose();
            // AutoStart lives in the registry rather than in the per-test settings, so a test that
            // set it to False would otherwise leave it False for later tests.
            SetAutoStart("True");
            System.Threading.Thread.Sleep(1000); // the programs a test started finish before the next one starts more
        }

        private string Url(string path)
        {
            return "http://127.0.0.1:" + mPort + "/" + path;
        }

        private static void SetAutoStart(string value)
        {
            // CreateSubKey opens the key if it exists and creates it otherwise, so this also works
            // when the key has never been written.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryConfigInfo.Instance.RegistryBase))
            {
                key.SetValue("AutoStart", value);
            }
        }

        private static void RunMain(params string[] args)
        {
            // Main is non-public; the argument array is wrapped in an object[] so that Invoke
            // passes it as Main's single string[] parameter instead of spreading its items as
            // separate arguments.
            typeof(BMULauncher).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }

        private static string Log()
        {
            string dir = ConfigManager.Instance.LogDir;
            // Every file in the log folder is joined, so a text is found whichever daily file
            // holds it; a missing folder gives an empty string, so a Contains check fails instead
            // of the read throwing.
            return Directory.Exists(dir) ? string.Concat(Array.ConvertAll(Directory.GetFiles(dir), f => File.ReadAllText(f))) : "";
        }

        [Fact]
        public void StartsTheBackupAppWithTheParsedArgumentsThenTheUpdater()
        {
            RunMain("/silent", "--plan", "Docs");
            // The slash form /silent is expected back as --silent, with the other arguments kept
            // in order and the program started in the install folder.
            Assert.Contains("GartelixBackup.exe [--silent --plan Docs] in " + Suite.Install, Suite.WaitFor(Suite.ProgramsLog, "GartelixBackup.exe [--silent"));
            Assert.Contains("GartelixUpdater.exe []", Suite.WaitFor(Suite.ProgramsLog, "GartelixUpdater.exe"));
        }

        [Fact]
        public void SendsTheUsageMetric()
        {
            RunMain();
            Assert.Contains("GET /metric?product=AutoSync&version=4.0.0.0", Suite.WaitFor(mServer.RequestLog, "/metric"));
        }

        /// <summary>
        /// A window that records the number of the last registered message it receives; Received
        /// stays 0 until one arrives.
        /// </summary>
        private class RunningApp : Form
        {
            public uint Received;

            protected override void WndProc(ref Message m)
            {
                // Numbers from 0xC000 up are the range RegisterWindowMessage hands out, so
                // ordinary window messages are ignored here.
                if ((uint)m.Msg >= 0xC000)
                {
                    Received = (uint)m.Msg;
                }
                base.WndProc(ref m);
            }
        }

        [Fact]
        public void RaisesTheRunningSyncAppThroughItsOpenMessage()
        {
            Suite.Set("ProductType", "Sync");
            Suite.Set("MonitorShellWindow", "Running app " + Guid.NewGuid());
            // The title is set from the MonitorShellWindow setting just written, which ties this
            // window to the one the launcher looks for.
            using (RunningApp app = new RunningApp { Text = ConfigurationManager.AppSettings["MonitorShellWindow"] })
            {
                // Reading Handle forces the window to be created before Main runs, even though the
                // form is never shown.
                IntPtr handle = app.Handle;
                RunMain("--case", "raise");
                // Pumps this thread's messages for at most 50 rounds of 100 ms, about five
                // seconds, and stops as soon as a registered message arrives.
                for (int t = 0; t < 50 && app.Received == 0; t++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
                // RegisterWindowMessage returns the same number for the same name, so this
                // compares against the number the launcher sent.
                Assert.Equal(Galvilix.Interop.User32.RegisterWindowMessage("OpenGartelixAutoSync"), app.Received);
            }
            Assert.Contains("Send OpenGartelixMessage to GartelixAutoSync.exe", Log());
        }

        [Fact]
        public void AutoStartFalseLaunchesNothing()
        {
            SetAutoStart("False");
            RunMain("--case", "autostart");
            // The updater is still started; no launched program may carry the autostart case
            // argument.
            Assert.DoesNotContain("autostart", Suite.WaitFor(Suite.ProgramsLog, "GartelixUpdater.exe"));
            Assert.Contains("Don't need to launch GartelixBackup.exe", Log());
        }

        [Fact]
        public void SilentSgmSyncStartsOnlyWhenPlansExist()
        {
            Suite.Set("ProductType", "Sync");
            Suite.Set("BuildType", "sgm");
            RunMain("--silent");
            Assert.Contains("AutoStart = False", Log());
            // A plan file now exists, so the second silent run is expected to log AutoStart =
            // True.
            string plan = Path.Combine(Branding.GetProductDataPath(), "instances", "p1");
            Directory.CreateDirectory(plan);
            File.WriteAllText(Path.Combine(plan, "p1.xml"), "<plan/>");
            using (RunningApp app = new RunningApp { Text = ConfigurationManager.AppSettings["MonitorShellWindow"] })
            {
                IntPtr handle = app.Handle; // raised, so that the real AutoSync is not started here
                RunMain("--silent");
            }
            Assert.Contains("AutoStart = True", Log());
        }

        [Fact]
        public void ASecondCopyRaisesTheFirstAndLaunchesNothing()
        {
            // The first copy holds the instance that JalbeNex.exe.config names; the second is a process of its own.
            using (new SingleInstance("GartelixLauncher"))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", "JalbeNex.exe --case second") { UseShellExecute = false, WorkingDirectory = Suite.Install }).WaitForExit();
            }
            Assert.Contains("another instance of Gartelix AutoSync is already running", Log());
            Assert.DoesNotContain("Try to launch", Log());
        }

        [Fact]
        public void AMissingUICultureShowsTheLaunchErrorBox()
        {
            string caption = null;
            Suite.Set("CurrentUICulture", null);
            // The && chain records the title and closes only forms whose title ends with launch
            // error; the assignment yields a non-null string, so the chain goes on to Close.
            Suite.OnForms(f => f.Text.EndsWith("launch error") && (caption = f.Text) != null && Close(f));
            RunMain();
            Assert.Equal("Gartelix AutoSync launch error", caption);
        }

        [Fact]
        public void MigratesPremiumAndWDPlansIntoTheProductFolder()
        {
            SetAutoStart("False");
            Suite.Set("AppName", "AutoBackupPremium");
            string old = Path.Combine(mHome, "Gartelix", "AutoBackup", "instances", "p1");
            string wd = Path.Combine(mHome, "WD", "WD Anywhere Backup", "instances", "p2");
            Directory.CreateDirectory(old);
            Directory.CreateDirectory(wd);
            File.WriteAllText(Path.Combine(old, "p1.xml"), "<plan/>");
            File.WriteAllText(Path.Combine(wd, "p2.xml"), "<plan/>");
            RunMain();
            string instances = Path.Combine(ConfigurationInfo.GetAppDataSubDir(), "instances");
            Assert.True(File.Exists(Path.Combine(instances, "p1", "p1.xml")));
            Assert.True(File.Exists(Path.Combine(instances, "p2", "p2.xml")));
            // Both sources must be gone after migration, the second one down to its top-level
            // folder.
            Assert.False(Directory.Exists(old) || Directory.Exists(Path.Combine(mHome, "WD")));
        }

        [Fact]
        public void MigratesAutoBackup25And20Plans()
        {
            SetAutoStart("False");
            Suite.Set("AppName", "AutoBackup");
            string old = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/Gartelix/AutoBackup/instances/p3";
            // Here the plan file sits directly in instances rather than in a per-plan folder; the
            // assertion below expects p4.xml to end up as instances/p4/p4.xml.
            string old20 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "/Gartelix/AutoBackup/instances";
            Directory.CreateDirectory(old);
            Directory.CreateDirectory(old20);
            File.WriteAllText(Path.Combine(old, "p3.xml"), "<plan/>");
            File.WriteAllText(Path.Combine(old20, "p4.xml"), "<plan/>");
            RunMain();
            Assert.True(File.Exists(Path.Combine(ConfigurationInfo.GetAppDataSubDir(), "instances", "p3", "p3.xml")));
            Assert.True(File.Exists(Path.Combine(ConfigurationInfo.GetAppDataSubDir(), "instances", "p4", "p4.xml")));
            // Only p4.xml has to leave old20, while the whole per-plan folder p3 must be removed.
            Assert.False(Directory.Exists(old) || File.Exists(Path.Combine(old20, "p4.xml")));
        }

        private void OfferUpdate(string directDownload, string buttonField)
        {
            File.WriteAllText(Path.Combine(mWeb, "GartelixSetup.exe"), "");
            // Overwrite is true, so the copy replaces the file just written and the web root holds
            // a runnable program under the installer's name.
            File.Copy(Path.Combine(Suite.Install, "GartelixSuiteProgram.exe"), Path.Combine(mWeb, "GartelixSetup.exe"), true);
            Directory.CreateDirectory(Path.Combine(mWeb, "update"));
            // DirectDownload chooses between downloading the file and opening the URL in a
            // browser, as the three update tests show.
            File.WriteAllText(Path.Combine(mWeb, "update", "version.txt"),
                "Version=9.0.0.0\nURL=" + Url("GartelixSetup.exe") + "\nDirectDownload=" + directDownload + "\n");
            Suite.Set("BuildType", "wd");
            SetAutoStart("False");
            // When the update form appears, the handler presses the button held in the named
            // private field.
            Suite.OnForms(f => f is InstallUpdateForm && Click(Suite.Field<Button>(f, buttonField)));
            RunMain();
        }

        /// <summary>
        /// Close and Click return true so they can end a &amp;&amp; chain inside an OnForms
        /// predicate.
        /// </summary>
        private static bool Close(Form f)
        {
            f.Close();
            return true;
        }

        private static bool Click(Button b)
        {
            b.PerformClick();
            return true;
        }

        private string Downloaded
        {
            get { return Path.Combine(mHome, "Gartelix", "AutoSync", "temp", "GartelixSetup.exe"); }
        }

        [Fact]
        public void UpdateDialogYesDownloadsAndRunsTheInstaller()
        {
            OfferUpdate("True", "mYesButton");
            Assert.True(File.Exists(Downloaded));
            // The downloaded file is a copy of the suite program, so its start is looked for in a
            // program log beside it rather than in the shared one.
            Assert.Contains("GartelixSetup.exe []", Suite.WaitFor(Path.Combine(Path.GetDirectoryName(Downloaded), "suite-programs.log"), "GartelixSetup"));
        }

        [Fact]
        public void UpdateDialogYesInUrlModeOpensTheBrowser()
        {
            OfferUpdate("False", "mYesButton");
            Assert.Contains(Url("GartelixSetup.exe"), Suite.WaitFor(Suite.BrowserLog, "GartelixSetup"));
        }

        [Fact]
        public void UpdateDialogRemindMeLaterDownloadsNothing()
        {
            OfferUpdate("True", "mLaterButton");
            Assert.False(File.Exists(Downloaded));
            // Remind me later leaves no downloaded file and is only logged.
            Assert.Contains("user click \"Remind me later\"", Log());
        }

        [Fact]
        public void WelcomeFormIsBrandedAndStartsBackupRestoreAndHelp()
        {
            string welcome = null;
            // On a thread of its own: the buttons end the message loop with Application.Exit.
            System.Threading.Thread t = new System.Threading.Thread(() =>
            {
                using (BMULauncher form = new BMULauncher("--silent"))
                {
                    form.Show();
                    welcome = Suite.Field<Label>(form, "mWelcomeLabel").Text;
                    // OnClick is protected on Control, so reflection raises the link's click as a
                    // user click would.
                    typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Suite.Field<LinkLabel>(form, "mHelpLinkLabel"), new object[] { EventArgs.Empty });
                    foreach (string handler in new[] { "mBackUpNowButton_Click", "mRestoreNowButton_Click" })
                    {
                        // The handlers are private and are called directly with a null sender
                        // rather than through their buttons.
                        typeof(BMULauncher).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
                    }
                }
            });
            t.Start();
            t.Join();
            Application.DoEvents(); // takes Application.Exit's quit message off this thread's queue
            Assert.Equal("Welcome to Gartelix AutoSync.", welcome);
            // programs holds the log as it was read once the restore launcher appeared; the backup
            // entry is then awaited on its own.
            string programs = Suite.WaitFor(Suite.ProgramsLog, "GartelixRestoreLauncher");
            Assert.Contains("GartelixBackup.exe [--silent]", Suite.WaitFor(Suite.ProgramsLog, "GartelixBackup.exe [--silent]"));
            Assert.Contains("GartelixRestoreLauncher.exe []", programs);
            Assert.Contains("docs/Help.htm#Configuring", Suite.WaitFor(Suite.BrowserLog, "Help"));
        }
    }
}
