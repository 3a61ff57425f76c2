using System;
using System.Configuration;

namespace Galvilix.Utility
{
    /// <summary>
    /// The maker's web pages. Their address is the "LandingURL" setting with {0} = the page name,
    /// e.g. "http://127.0.0.1:8080/landing?page={0}".
    /// </summary>
    public static class Landing
    {
        public enum PageType
        {
            Update,
            Uninstall,
            RegistrationComplete,
            AutoBackup,
            GartelixShare
        }

        /// <summary>
        /// The page's address, or "" when the setting is missing.
        /// </summary>
        public static string LandingURL(PageType page)
        {
            string format = ConfigurationManager.AppSettings["LandingURL"];
            return string.IsNullOrEmpty(format) ? string.Empty : string.Format(format, page);
        }

        /// <summary>
        /// Opens the page in the user's browser; failures are only logged.
        /// </summary>
        public static void DoRedirectLanding(PageType page)
        {
            string url = LandingURL(page);
            if (url.Length == 0)
            {
                DBG.WARNING("Landing::DoRedirectLanding() - no LandingURL setting for " + page);
                return;
            }
            try
            {
                InternetBrowser.LaunchBrowser(url);
            }
            catch (Exception e)
            {
                DBG.ERROR("Landing::DoRedirectLanding() - " + url + " - " + e.Message);
            }
        }
    }
}
