/*
 * Starts the AutoSync client process. Main sets up a log listener and picks a product name for
 * messages, applies the UI culture from the .config file, and makes sure the instances and logs
 * data folders exist. It may then wait a configured startup delay before handing control to the
 * shared Instance through Run. If reading the culture or creating the folders fails, Main shows a
 * localized error box and returns without calling Run. CreateMainWindow supplies the form for the
 * base shell.
 */
using System;
using System.IO;
using System.Configuration;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.Threading;
using System.Drawing.Drawing2D;
using System.Security.Permissions;
using System.Globalization;

using Gartelix.Client.AutoSync;

using Galvilix.Utility;
using Galvilix.Interop;
using DevComponents.DotNetBar;

namespace Gartelix.Client
{
    /// <summary>
    /// Provides the initial process context for AutoSync.
    /// This is the real init point in this product.
    /// </summary>
    [PermissionSetAttribute(SecurityAction.LinkDemand, Name = "FullTrust")]
    public class AutoSyncShell : ClientShell
    {
        protected AutoSyncShell()
        {
        }

        private static string productName = "AutoSync";
        /// <summary>
        /// Built once when the type is initialized; the protected constructor stops code outside
        /// subclasses from creating more.
        /// </summary>
        public static readonly AutoSyncShell Instance = new AutoSyncShell();

        [STAThread]
        static void Main(string[] args)
        {
            ResourceManager resMgr = new ResourceManager("Gartelix.Client.AutoSync.FormStrings", Assembly.GetExecutingAssembly());
            // The log name is the executable's file name with ".log" added, so
            // "GartelixAutoSync.exe" logs to "GartelixAutoSync.exe.log".
            String FILENAME = Path.GetFileName(System.Windows.Forms.Application.ExecutablePath) + ".log";
            DBG.AddListener(FILENAME);

            // get the running process's branded product name
            //
            productName = Path.GetFileName(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath));
            // The branding name replaces the executable's folder name when it can; any exception
            // from the lookup is swallowed, so the folder name stays.
            try
            {
                productName = Branding.Instance.GetName(Branding.NameType.Instance);
            }
            catch
            {
            }

            // set the current UI culture
            //
            try
            {
                // If CurrentUICulture is missing, null reaches the CultureInfo constructor, which
                // throws, so the error box path below runs.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
            }
            catch (Exception eApp)
            {
                DBG.ERROR("### AutoSyncShell::Main() - Error reading .config file - " + eApp.ToString());
                MessageBox.Show(string.Format(resMgr.GetString("LaunchErrorMsg.Text"), productName) + "  (GartelixAutoSync.exe.config)",
                    string.Format(resMgr.GetString("LaunchErrorCaption.Text"), productName), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // get the path to the common application data directory and the sub dirs used to store instance and log files
            //
            string sAppDir;
            string sInstancesDir;
            string sLogsDir;
            try
            {
                sAppDir = Branding.GetProductDataPath();
                sInstancesDir = Path.Combine(sAppDir, "instances");
                sLogsDir = Path.Combine(sAppDir, "logs");

                if (!Directory.Exists(sInstancesDir))
                {
                    Directory.CreateDirectory(sInstancesDir);
                }
                if (!Directory.Exists(sLogsDir))
                {
                    Directory.CreateDirectory(sLogsDir);
                }
            }
            catch (Exception ex)
            {
                // Logging is wrapped on its own so that a failure there still lets the message box
                // appear.
                try
                {
                    DBG.ERROR("### AutoSyncShell::Main() - Error launching app - Could not get/create data paths for instances and logs - " + ex.ToString());
                }
                catch
                {
                }
                MessageBox.Show(string.Format(resMgr.GetString("LaunchErrorMsg.Text"), productName),
                    string.Format(resMgr.GetString("LaunchErrorCaption.Text"), productName), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // check for the startup delay registry flag
            //
            string startupDelayFlag = RegistryConfigInfo.Instance.GetValue("StartupDelayFlag", false.ToString()).ToString();
            // The flag is stored as text, so the delay runs only when it equals
            // Boolean.TrueString, "True".
            if (startupDelayFlag == true.ToString())
            {
                int sleepTime;
                // If StartupDelay is missing or not an integer, TryParse leaves sleepTime at 0 and
                // nothing waits; "30" sleeps 30,000 ms.
                int.TryParse(ConfigurationManager.AppSettings["StartupDelay"], out sleepTime);
                // The flag is cleared after the wait, so later launches skip the delay until
                // something sets it again.
                System.Threading.Thread.Sleep(sleepTime * 1000);

                // reset the registry value
                RegistryConfigInfo.Instance.SetValue("StartupDelayFlag", false.ToString());
            }

            DBG.INFO("AutoSyncShell::Main() - AutoSync launched");

            // Entry point for messages and such
            Instance.Run(args);
        }

        /// <summary>
        /// Gives the base shell its main window, an AutoSyncMonitorShell built from the given
        /// arguments.
        /// </summary>
        protected override Form CreateMainWindow(string[] args)
        {
            return new AutoSyncMonitorShell(args);
        }
    }
}
