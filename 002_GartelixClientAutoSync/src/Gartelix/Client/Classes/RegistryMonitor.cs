using System;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace Gartelix.Client.Classes
{
    /// <summary>
    /// Watches one key of HKEY_CURRENT_USER ("HKEY_CURRENT_USER\Software\...", or '/' as Path.Combine
    /// joins it here) from its own thread and raises RegChanged whenever its values differ from the
    /// last look; Error when the key cannot be read.
    /// </summary>
    public class RegistryMonitor
    {
        private const int PollMilliseconds = 500;
        private string mSubKey;
        private Thread mThread;
        private string mLast;

        public event EventHandler RegChanged;
        public event ErrorEventHandler Error;

        public RegistryMonitor(string name)
        {
            int cut = name.IndexOfAny(new char[] { '\\', '/' });
            mSubKey = cut < 0 ? "" : name.Substring(cut + 1);
        }

        /// <summary>Changes after this call are raised.</summary>
        public void Start()
        {
            mLast = Snapshot();
            mThread = new Thread(new ThreadStart(Monitor));
            mThread.IsBackground = true;
            mThread.Start();
        }

        private void Monitor()
        {
            while (true)
            {
                Thread.Sleep(PollMilliseconds);
                try
                {
                    string now = Snapshot();
                    if (now != mLast)
                    {
                        mLast = now;
                        if (RegChanged != null)
                        {
                            RegChanged(this, EventArgs.Empty);
                        }
                    }
                }
                catch (Exception e)
                {
                    if (Error != null)
                    {
                        Error(this, new ErrorEventArgs(e));
                    }
                }
            }
        }

        // The key's values as text; "" while the key does not exist.
        private string Snapshot()
        {
            StringBuilder text = new StringBuilder();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(mSubKey))
            {
                if (key != null)
                {
                    foreach (string name in key.GetValueNames())
                    {
                        text.Append(name).Append('=').Append(key.GetValue(name)).Append('\n');
                    }
                }
            }
            return text.ToString();
        }
    }
}
