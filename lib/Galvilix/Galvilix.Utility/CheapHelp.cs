using System;
using System.IO;

namespace Galvilix.Utility
{
    /// <summary>
    /// Shows the product's help file (named by the branding file) in the browser.
    /// </summary>
    public static partial class CheapHelp
    {
        public static string GetHelpFileName()
        {
            return Branding.Instance.GetName("HelpFile");
        }

        /// <summary>
        /// Opens the help file at the given topic (an anchor of the page).
        /// </summary>
        public static void ShowHelp(string helpFilePath, string topic)
        {
            string url = new Uri(Path.GetFullPath(helpFilePath.Replace('\\', Path.DirectorySeparatorChar))).AbsoluteUri;
            InternetBrowser.LaunchBrowser(string.IsNullOrEmpty(topic) ? url : url + "#" + topic);
        }
    }
}
