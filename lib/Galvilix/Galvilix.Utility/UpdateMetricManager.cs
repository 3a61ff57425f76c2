/*
 * Sends one synchronous GET whose query carries the product name, build version, build type and OS
 * version to the URL in the UpdateMetricURL app setting. An empty or missing setting sends
 * nothing, and any failure is only logged as a warning, so Update never throws.
 */
using System;
using System.Configuration;
using System.Net;

namespace Galvilix.Utility
{
    /// <summary>
    /// Sends the usage metric (product, version, build type, OS) to the "UpdateMetricURL" setting.
    /// </summary>
    public class UpdateMetricManager
    {
        public void Update()
        {
            try
            {
                string url = ConfigurationManager.AppSettings["UpdateMetricURL"];
                if (string.IsNullOrEmpty(url))
                {
                    return;
                }
                // Each value is escaped so that spaces or '&' in, say, the OS string cannot split
                // the query.
                string query = string.Format("product={0}&version={1}&build={2}&os={3}",
                    Uri.EscapeDataString(Branding.Instance.GetName(Branding.NameType.ProductOnly)),
                    Uri.EscapeDataString(VersionInfo.GetBuildVersion()),
                    Uri.EscapeDataString(VersionInfo.GetBuildType()),
                    Uri.EscapeDataString(Environment.OSVersion.ToString()));
                using (WebClient client = new WebClient())
                {
                    // Joins with '&' when the setting already holds a query and with '?'
                    // otherwise. The reply is discarded, and the caller blocks until it arrives or
                    // the request fails.
                    client.DownloadString(url + (url.Contains("?") ? "&" : "?") + query);
                }
            }
            catch (Exception ex)
            {
                DBG.WARNING("UpdateMetricManager::Update() - " + ex.Message);
            }
        }
    }
}
