using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Gartelix.Tests
{
    /// <summary>
    /// Test helpers: settings, a private per-user folder, the suite programs' record, a recording
    /// browser, and driving forms from their own message loop.
    /// </summary>
    static class Suite
    {
        public static readonly string Install = Path.GetDirectoryName(typeof(Galvilix.Utility.DBG).Assembly.Location);
        public static readonly string ProgramsLog = Path.Combine(Install, "suite-programs.log");
        public static readonly string BrowserLog = Path.Combine(Install, "browser.log");

        static Suite()
        {
            // The desktop's opener (xdg-open) records what it is asked to open.
            string bin = Path.Combine(Install, "test-bin");
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$@\" >> " + BrowserLog + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>Changes a setting of the running configuration (Mono hands out a copy of appSettings per read).</summary>
        public static void Set(string key, string value)
        {
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Configuration config = (Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(system, null);
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
        }

        /// <summary>A fresh application data folder, emptied records.</summary>
        public static string NewHome()
        {
            string home = Path.Combine(Path.GetTempPath(), "gartelix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            File.Delete(ProgramsLog);
            File.Delete(BrowserLog);
            return home;
        }

        /// <summary>The text of a record once it holds the expected text, or what it holds after the wait.</summary>
        public static string WaitFor(string file, string expected, int ms = 20000)
        {
            string text = "";
            for (int t = 0; t < ms; t += 100)
            {
                text = File.Exists(file) ? File.ReadAllText(file) : "";
                if (text.Contains(expected))
                {
                    break;
                }
                Application.DoEvents();
                Thread.Sleep(100);
            }
            return text;
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        private static System.Windows.Forms.Timer sTimer;

        /// <summary>On each tick of the running message loop, hands every open form to act until it returns true.</summary>
        public static void OnForms(Func<Form, bool> act)
        {
            if (sTimer != null)
            {
                sTimer.Dispose(); // a test's driver never outlives the next test that drives forms
            }
            System.Windows.Forms.Timer timer = sTimer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (act(f))
                    {
                        timer.Dispose();
                        return;
                    }
                }
            };
            timer.Start();
        }
    }
}
