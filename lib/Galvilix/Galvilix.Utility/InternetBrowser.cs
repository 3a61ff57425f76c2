using System.Diagnostics;

namespace Galvilix.Utility
{
    public static class InternetBrowser
    {
        /// <summary>
        /// Opens the address in the user's default browser (on Unix through the desktop's opener,
        /// xdg-open, since Mono's shell execute runs only programs).
        /// </summary>
        public static void LaunchBrowser(string url)
        {
            DBG.INFO("InternetBrowser::LaunchBrowser() - " + url);
            if (System.Environment.OSVersion.Platform == System.PlatformID.Unix)
            {
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + url + "\"") { UseShellExecute = false });
            }
            else
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
        }
    }
}
