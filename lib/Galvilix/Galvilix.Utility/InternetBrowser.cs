using System.Diagnostics;

namespace Galvilix.Utility
{
    public static class InternetBrowser
    {
        /// <summary>
        /// Opens the address in the user's default browser.
        /// </summary>
        public static void LaunchBrowser(string url)
        {
            DBG.INFO("InternetBrowser::LaunchBrowser() - " + url);
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
