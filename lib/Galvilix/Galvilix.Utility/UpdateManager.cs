using System;
using System.Configuration;
using System.Net;

namespace Galvilix.Utility
{
    /// <summary>
    /// Outcome of an update check. NoError means the version file was read and announces a newer
    /// version (the launcher's "update version file available"); UpdatesAvailable names the same
    /// outcome for the AutoSync window.
    /// </summary>
    public enum CheckUpdateResultCode
    {
        UpdatesAvailable = 0,
        NoError = UpdatesAvailable,
        NoUpdates,
        NoNetworkConnection,
        InvalidVersionFile
    }

    /// <summary>
    /// The newest version as the version file announces it.
    /// </summary>
    [Serializable]
    public partial class UpdateVersionItem
    {
        public string Version;
        private string mUrl;
        /// <summary>"True" when the installer is downloaded and run, else the URL is opened in the browser.</summary>
        public string DirectDownload;

        public string URL
        {
            get { return mUrl; }
            set { mUrl = value; }
        }
    }

    /// <summary>
    /// Checks for updates: reads the plain version file (Key=Value lines: Version, URL,
    /// DirectDownload) from the "UpdateVersionURL" setting and compares its version
    /// with the running build.
    /// </summary>
    public partial class UpdateManager
    {
        private UpdateVersionItem mUpdateVersion;

        public UpdateVersionItem UpdateVersion
        {
            get { return mUpdateVersion; }
        }

        public CheckUpdateResultCode HasUpdates()
        {
            string text;
            try
            {
                using (WebClient client = new WebClient())
                {
                    text = client.DownloadString(ConfigurationManager.AppSettings["UpdateVersionURL"]);
                }
            }
            catch (Exception ex)
            {
                DBG.WARNING("UpdateManager::HasUpdates() - version file not reached - " + ex.Message);
                return CheckUpdateResultCode.NoNetworkConnection;
            }

            UpdateVersionItem item = new UpdateVersionItem();
            foreach (string line in text.Split('\n'))
            {
                int eq = line.IndexOf('=');
                if (eq <= 0)
                {
                    continue;
                }
                string key = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim();
                if (key == "Version") item.Version = value;
                else if (key == "URL") item.URL = value;
                else if (key == "DirectDownload") item.DirectDownload = value;
            }

            Version newest;
            if (item.URL == null || !System.Version.TryParse(item.Version, out newest))
            {
                DBG.WARNING("UpdateManager::HasUpdates() - invalid version file");
                return CheckUpdateResultCode.InvalidVersionFile;
            }
            mUpdateVersion = item;
            bool newer = newest > new Version(VersionInfo.GetBuildVersion());
            DBG.INFO("UpdateManager::HasUpdates() - newest " + item.Version + (newer ? " is newer" : " is not newer"));
            return newer ? CheckUpdateResultCode.UpdatesAvailable : CheckUpdateResultCode.NoUpdates;
        }
    }
}
